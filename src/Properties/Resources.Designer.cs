namespace VeldeFen.Properties
{
    /// <summary>
    /// Stark typisierte Ressourcenklasse für die Symbole aus Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("VeldeFen.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Icon versandbox
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("versandbox"); }
        }

        internal static global::System.Drawing.Icon exit
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("exit"); }
        }

        internal static global::System.Drawing.Icon optionen
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("optionen"); }
        }

        internal static global::System.Drawing.Icon lizenzinfo
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("lizenzinfo"); }
        }

        internal static global::System.Drawing.Icon sendebericht
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("sendebericht"); }
        }

        internal static global::System.Drawing.Icon help
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("help"); }
        }

        internal static global::System.Drawing.Icon lock_silver
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("lock_silver"); }
        }

        internal static global::System.Drawing.Icon lock_yellow
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("lock_yellow"); }
        }
    }
}

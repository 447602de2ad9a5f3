namespace HotKeyApp
{
    /// <summary>
    /// The tray icons: the button without a scanner, and with a scanner ready.
    /// </summary>
    internal class Resource1
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("HotKeyApp.Resource1", typeof(Resource1).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Icon APP_Icon_Button_none
        {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("APP_Icon_Button_none"); }
        }

        internal static System.Drawing.Icon APP_Icon_Button
        {
            get { return (System.Drawing.Icon)ResourceManager.GetObject("APP_Icon_Button"); }
        }
    }
}

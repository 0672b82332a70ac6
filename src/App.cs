using System.Collections.Generic;
using System.Windows;
using Soccer_World_Cup.Components;

namespace Soccer_World_Cup
{
    /// <summary>
    /// The application class the plug-in starts: it keeps the init params as resources, turns on edit
    /// and browse mode from them and shows the page.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            this.Startup += new StartupEventHandler(Application_Startup);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            foreach (KeyValuePair<string, string> param in e.InitParams)
            {
                this.Resources.Add(param.Key, param.Value);
            }
            Stage.EditMode = e.InitParams.ContainsKey("edit") && e.InitParams["edit"] == "true";
            Stage.BrowseMode = e.InitParams.ContainsKey("browse") && e.InitParams["browse"] == "true";
            if (e.InitParams.ContainsKey("service"))
            {
                Common.ServiceURL = e.InitParams["service"];
            }
            this.RootVisual = new MainPage();
        }
    }
}

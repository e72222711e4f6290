namespace ASP {
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    
    
    [global::System.Runtime.CompilerServices.CompilerGlobalScopeAttribute()]
    public class global_asax : System.Web.HttpApplication {
        
        protected System.Web.Profile.DefaultProfile Profile {
            get {
                // The cast throws if the configured profile is not a DefaultProfile; a null
                // Context.Profile yields null.
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        
        private static bool __initialized = false;
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global_asax() {
            // Only the first constructed instance sets the flag; later instances skip this block.
            if ((global_asax.__initialized == false)) {
                global_asax.__initialized = true;
            }
        }
        
        /// <summary>
        /// Runs once per application domain start, not once per pooled HttpApplication instance.
        /// </summary>
        private void Application_Start(object sender, System.EventArgs e) {
            try {
                // Any exception from the firmware update is discarded, so a failed update never
                // stops the application from starting.
                AAstra_Helper.updateFirmware(this.Server);
            }
            catch {
            }
        }
        
        private void Application_End(object sender, System.EventArgs e) {
            //  Code that runs on application shutdown
        }
        
        private void Application_Error(object sender, System.EventArgs e) {
            //  Code that runs when an unhandled error occurs
        }
        
        private void Session_Start(object sender, System.EventArgs e) {
            //  Code that runs when a new session is started
        }
        
        private void Session_End(object sender, System.EventArgs e) {
            //  Code that runs when a session ends. 
            //  Note: The Session_End event is raised only when the sessionstate mode
            //  is set to InProc in the Web.config file. If session mode is set to StateServer 
            //  or SQLServer, the event is not raised.
        }
    }
}

namespace __ASP {
    internal class FastObjectFactory_app_global_asax {
        
        private FastObjectFactory_app_global_asax() {
        }
        
        private static object Create_ASP_global_asax() {
            return new ASP.global_asax();
        }
    }
}

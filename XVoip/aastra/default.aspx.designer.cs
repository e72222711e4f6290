public partial class aastra_default {
    
    /// <summary>
    /// Controllo TextBox1.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox TextBox1;
    
    /// <summary>
    /// Controllo Button1.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button Button1;
    
    /// <summary>
    /// Controllo Button2.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button Button2;
}

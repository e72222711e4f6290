public partial class aastra_addPhone {
    
    /// <summary>
    /// Controllo TextBox1.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox TextBox1;
    
    /// <summary>
    /// Controllo Button1.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button Button1;
    
    /// <summary>
    /// Controllo Literal1.
    /// </summary>
    protected global::System.Web.UI.WebControls.Literal Literal1;
}

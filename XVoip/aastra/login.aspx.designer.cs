public partial class Login {
    
    /// <summary>
    /// Controllo TextBox1.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox TextBox1;
    
    /// <summary>
    /// Controllo TextBox2.
    /// </summary>
    protected global::System.Web.UI.WebControls.TextBox TextBox2;
    
    /// <summary>
    /// Controllo Button1.
    /// </summary>
    protected global::System.Web.UI.WebControls.Button Button1;
}

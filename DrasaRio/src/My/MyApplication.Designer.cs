#pragma warning disable 1591

namespace DrasaRio.My {
    
    
    /// <summary>
    /// Application class for VB-style application framework.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("MyTemplate", "10.0.0.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal class MyApplication : global::Microsoft.VisualBasic.ApplicationServices.ApplicationBase {
    }
}

#pragma warning restore 1591

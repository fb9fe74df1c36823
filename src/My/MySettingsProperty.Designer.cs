namespace USB2ANY_VB_Example.My
{
    [global::Microsoft.VisualBasic.CompilerServices.StandardModule()]
    [global::Microsoft.VisualBasic.HideModuleName()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class MySettingsProperty
    {
        [global::System.ComponentModel.Design.HelpKeywordAttribute("My.Settings")]
        internal static global::USB2ANY_VB_Example.My.MySettings Settings
        {
            get
            {
                return global::USB2ANY_VB_Example.My.MySettings.Default;
            }
        }
    }
}

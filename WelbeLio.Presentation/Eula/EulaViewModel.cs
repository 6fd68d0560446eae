namespace WelbeLio.Eula
{
    /// <summary>
    /// Shows the EULA of the given type. VerifyEula(true) asks for acceptance and stores the
    /// answer; VerifyEula(false) only shows the text.
    /// </summary>
    public class EulaViewModel
    {
        private readonly EulaType _eulaType;
        private readonly bool _modal;

        public EulaViewModel(EulaType eulaType, bool modal)
        {
            _eulaType = eulaType;
            _modal = modal;
        }

        public EULAResult VerifyEula(bool askAcceptance)
        {
            EulaWindow window = new EulaWindow(_eulaType, askAcceptance);
            if (!_modal)
            {
                window.Show();
                return EULAResult.None;
            }
            window.ShowDialog();
            if (askAcceptance && window.Result != EULAResult.CloseButtonClick)
            {
                new EulaBL().SetSEULAState(window.Result);
            }
            return window.Result;
        }
    }
}

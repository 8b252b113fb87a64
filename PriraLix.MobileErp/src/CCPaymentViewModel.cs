/*
 * Exposes the URL and title of a CCPayment passed to Init and sends a returned string back to that
 * model.
 */
namespace PriraLix.MobileErp
{
    public class CCPaymentViewModel : BaseViewModel
    {

        public string NavigateToURL { get; private set; }

        public Record PaymentRecord { get; private set; }


        internal CCPayment myModel { get; set; }

        public override void Init(object args = null)
        {
            base.Init(args);
            myModel = args as CCPayment;
            if (myModel == null) return;
            NavigateToURL = myModel.Url;
            Title = myModel.Title;
        }

        public void ReturnCommand(string s)
        {
            // The task from ReturnResult is not awaited, and the empty continuation discards its
            // outcome.
            myModel.ReturnResult(s).ContinueWith((r) => { });
        }
    }
}

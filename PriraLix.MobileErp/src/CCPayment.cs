/*
 * Runs a credit-card payment step as an action. Present checks the connection, opens the
 * CCPaymentViewModel page and waits on returnTaskSource until that page completes it, with a URL
 * expected in ReturnValue. A non-empty URL is sent to the server as the creditcardurl input field
 * through the base action's Present, and an empty one ends the step with null. ProcessResult then
 * shows the server message when the base processing returns true.
 */
using System;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    public class CCPayment:Action
    {
        public string Url { get; set; }


        public CCPayment(string name, Record rec, System.Collections.Concurrent.ConcurrentDictionary<string, PriraLix.MobileErp.Models.DataModel.TableField> localvars = null) : base(name, rec, true, localvars)
        {
            Title = rec.Description;
            this.rec = rec;
            // HasReturnTask and a fresh TaskCompletionSource must be set here, because Present
            // awaits returnTaskSource.Task and cannot resume until something completes it.
            HasReturnTask = true;
            returnTaskSource = new TaskCompletionSource<object>();
        }


        public override async Task<object> Present()
        {
            if (await WebServiceClient.ErrorIfNotConnected(true))
            {
                Logger.AddMessageToLog("CCPayment: present - no connection");
                return null;
            }

            await App.INSTANCE.NavigateTo<CCPaymentViewModel>(this);

            await returnTaskSource.Task;

            // A null or empty ReturnValue, or one that is not a string, counts as cancelled and
            // skips the server call.
            if(string.IsNullOrEmpty(ReturnValue as string))
            {
                App.INSTANCE.AddDebugMessage( "CCPayment: Present finished");
                return null;
            }

            request.InputFields = new System.Collections.Generic.List<ActionInputField>
            {
                new ActionInputField { Name = "creditcardurl", Value = (ReturnValue as string) }
            };

            App.INSTANCE.AddDebugMessage( "CCPayment: Present - navigate to base.Present");

            // The base task is awaited here, so the caller receives the server result after the
            // round trip.
            return await base.Present();
        }

        protected override async Task<bool> ProcessResult(ServerMessage sm)
        {
            if (string.IsNullOrEmpty(ReturnValue as string)){
                Logger.AddMessageToLog("CCPayment: process result - return value is empty");
                return true;
            }
            if (await base.ProcessResult(sm))
            {
                await App.INSTANCE.ShowErrorAndWait(sm.Message);
             }
            else
            {
                App.INSTANCE.AddDebugMessage("CCPayment: process result - answer is false");
            }
            return false;
        }

        public override Type GetViewModelType()
        {
            return typeof(CCPaymentViewModel);
        }

    }
}

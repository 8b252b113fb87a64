/*
 * Runs the change-password action. Once the server answers with a message that starts with "OK",
 * it applies the new password locally: the database is rekeyed, and the active connection's
 * password fields are updated and saved in the Connection table. SaveInputValues must run before
 * ProcessResult, because it captures the password and hint from the second and fourth page fields.
 */
using PriraLix.MobileErp.Models;
using System;
using System.Threading.Tasks;


namespace PriraLix.MobileErp
{
    internal class ChangePasswordAction : PriraLix.MobileErp.Action
    {
        public ChangePasswordAction() : base("ChangePassword", null)
        {
        }

        protected override bool SaveInput => false;

        private string password { get; set; }
        private string hint { get; set; }

        public override void SaveInputValues(PageRecord r)
        {
            base.SaveInputValues(r);
            password = r.PageFields[1].DisplayText;
            hint = r.PageFields[3].DisplayText;
        }

        protected override async Task<bool> ProcessResult(ServerMessage sm)
        {
            // A null reply, or one that does not start with "OK", goes to the base action's
            // handling.
            if (sm == null || !sm.Message.StartsWith("OK"))
            {
                return await base.ProcessResult(sm);
            }

            // Any error is caught here and shown only after the loading indicator is hidden.
            Exception ex = null;
            try { 
                // The connection's database is keyed with its password, so it takes the new one.
                Connection.ActiveConnection.DB.Rekey(password, Connection.ActiveConnection.HasPassword);
                Connection.ActiveConnection.Password = password;
                Connection.ActiveConnection.PasswordHash = Database.ComputeHash(password);
                Connection.ActiveConnection.PasswordHint = hint;
                // An empty new password means the connection no longer has a password, so
                // HasPassword becomes false.
                Connection.ActiveConnection.HasPassword = !string.IsNullOrEmpty(password);
                Database.ExecuteNonQuery("update Connection set PasswordHash = ?, PasswordHint = ?, HasPassword = ? where Id = ?", Connection.ActiveConnection.PasswordHash, Connection.ActiveConnection.PasswordHint, Connection.ActiveConnection.HasPassword, Connection.ActiveConnection.Id);
            }
            catch(Exception e) {
                ex = e;
            }
            PopupMenu.HideLoading();
            if (ex != null) { 
                await App.INSTANCE.ShowExceptionAndWait(ex);
                await App.INSTANCE.ShowErrorAndWait(TranslateExtensions.translateDictKey("password_change_error"));
            }
            await App.INSTANCE.ShowErrorAndWait(TranslateExtensions.translateDictKey("password_changed"));
            return false;
        }
    }
}

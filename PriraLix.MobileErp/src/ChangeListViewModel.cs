/*
 * Backs the change list screen and registers the named commands that act on its ChangeRecord
 * items: undo, retry, opening the record's data page, details, error text, log and the history
 * toggle. The static handlers find the live ChangeListViewModel through
 * App.INSTANCE.CurrentViewModel. They refresh the screen through rebuild, which refills the
 * ChangeList with or without history and then rebuilds the items. Two flags coordinate refreshes.
 * ignoreRebuild mutes record-changed refreshes during a bulk undo. resetAfterNavigation makes
 * OnAppearing rebuild after returning from a data page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
    [BasicCommand]
    public class ChangeListViewModel : RecordListViewModel
    {
        /// <summary>
        /// Set only while UndoAll runs, so each per-item undo does not refill the list; a single
        /// rebuild follows at the end.
        /// </summary>
        private bool ignoreRebuild;
        private bool isHistoryIncluded;  //false = return open, true = returns all history
        /// <summary>
        /// Set by GoToDataPage, then consumed and cleared by the next OnAppearing.
        /// </summary>
        private bool resetAfterNavigation;

        [BasicCommand]
        public static void AddBasicCommands()
        {
            // Each key maps to a handler that receives the tapped record; handlers that work on
            // the whole list ignore it.
            Command.BasicCommands["ChangeShowDataPage"] = new BaseCommandParameters(r => GoToDataPage(r));
            Command.BasicCommands["ChangeIncludeHistory"] = new BaseCommandParameters(r => SwitchHistoryInclude());
            Command.BasicCommands["ChangeUndoAll"] = new BaseCommandParameters(r => UndoAll());
            Command.BasicCommands["ChangeRetryAll"] = new BaseCommandParameters(r => RetryAll());
            Command.BasicCommands["ChangeShowDetails"] = new BaseCommandParameters(r => ShowDetails(r));
            Command.BasicCommands["ChangeShowError"] = new BaseCommandParameters(r => ShowError(r));
            Command.BasicCommands["ChangeLog"] = new BaseCommandParameters(r => ShowLog(r));
            Command.BasicCommands["ChangeUndo"] = new BaseCommandParameters(r => UndoChange(r));
            Command.BasicCommands["ChangeRetry"] = new BaseCommandParameters(r => RetryChange(r));
        }

        private static async Task UndoAll()
        {
            if (App.INSTANCE.CurrentViewModel is ChangeListViewModel vm)
            {
                bool result = await App.INSTANCE.ShowWarningAndWait("undo_all_changes_question".translateDictKey());
                if (result)
                {
                    vm.ignoreRebuild = true;

                    // DistinctBy keeps the first ChangeRecord per TableName, and otherRecs holds
                    // everything else. For example, with three changes on table A and one on B,
                    // two A changes go through the first loop with inoreEvents true, and the first
                    // A and the B change go through the second loop with it false.
                    var recs = vm.Items.Where(c => c is ChangeRecord).DistinctBy(c => (c as ChangeRecord).TableName);
                    var otherRecs = vm.Items.Except(recs);
                    foreach (var c in otherRecs)
                        await UndoChange(c, true, true);
                    foreach (var c in recs)
                        await UndoChange(c, true, false);

                    // Cleared before the explicit rebuild so later record changes refresh the list
                    // again.
                    vm.ignoreRebuild = false;
                    vm.rebuild();
                }
            }
        }

        private static async Task RetryAll()
        {
            if (App.INSTANCE.CurrentViewModel is ChangeListViewModel vm)
            {
                // Runs silently, so items that are not Submitted are skipped. Each successful
                // retry also rebuilds the list itself, before the final rebuild here.
                foreach (var c in vm.Items)
                    await RetryChange(c, true);
                vm.rebuild();
            }
        }

        public override void Init(object args)
        {
            base.Init(args);
        }

        public static async Task GoToDataPage(Record rr)
        {
            ChangeRecord r = rr as ChangeRecord;
            // Without page columns there is nothing to open.
            if (r?.RecordPage?.Columns == null) return;
            if (r.IsDeleted)
            {
                await App.INSTANCE.ShowErrorAndWait("deleted_record_command".translateDictKey());
                return;
            }
            // Marks the list for a refresh when the user comes back from the data page.
            if (App.INSTANCE?.CurrentViewModel is ChangeListViewModel currentViewModel)
                currentViewModel.resetAfterNavigation = true;
            // The page is finished with the change's record before it is shown.
            await r.RecordPage.FinishPageBuilding(true, null, r.Rec);
            await r.RecordPage.Present();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            if (resetAfterNavigation)
                rebuild();

            resetAfterNavigation = false;
        }


        public static async Task ShowError(Record rr)
        {
            ChangeRecord r = rr as ChangeRecord;
            if (r == null) return;
            // Nothing is shown when the record has no error message.
            string error = r.Rec.ErrorMessage;
            if (!string.IsNullOrEmpty(error))
                await App.INSTANCE.ShowErrorAndWait(error);
        }

        public static async Task ShowDetails(Record rr)
        {
            ChangeRecord r = rr as ChangeRecord;
            if (r == null) return;
            await new ChangeDetailsList(r).Present();
        }
        public static async Task ShowLog(Record rr)
        {
            await new ChangeList().Present();
        }

        /// <summary>
        /// Needs at least one Change item and a record. Changes still processing, or whose first
        /// item is neither Submitted nor Sent, are refused, with a message unless silent_mode. New
        /// records are deleted, while existing ones have all changes undone, saved and their trace
        /// removed. silent_mode also skips the confirmation.
        /// </summary>
        public static async Task UndoChange(Record rr, bool silent_mode = false, bool inoreEvents = false)
        {
            ChangeRecord r = rr as ChangeRecord;
            if (r?.Items == null || r.Items.Count == 0 || r.Rec == null) return;
            if (r.IsProcessingStatus)
            {
                if (!silent_mode)
                    await App.INSTANCE.ShowErrorAndWait(BaseViewModel.ProcessingMessage.translateDictKey());
                return;
            }
            // Only the first item's status decides for the whole group.
            if ((r.Items[0].Status != Models.Status.Submitted) && (r.Items[0].Status != Models.Status.Sent))
            {
                if (!silent_mode)
                    await App.INSTANCE.ShowErrorAndWait("cant_undo_this_change".translateDictKey());
                return;
            }
            // Kept true around the delete or undo so these edits are not recorded as new changes;
            // it is cleared again if the warning is declined.
            r.Rec.DontSaveChanges = true;
            if (r.Rec.IsNewRecord)
            {
                await r.Rec.Delete(!silent_mode, false);
                //DO NOT do r.Rec.removeTrace();
            }
            else
            {
                // This branch runs only when IsNewRecord is false, so the prompt key is
                // undo_changes_question. A declined prompt restores DontSaveChanges before
                // returning.
                if (!silent_mode && !await App.INSTANCE.ShowWarningAndWait(
                    (r.Rec.IsNewRecord ? "delete_record_question" : "undo_changes_question").translateDictKey()))
                {
                    r.Rec.DontSaveChanges = false;
                    return;
                }
                r.Rec.UndoAllChanges();
                // inoreEvents is passed through as the last argument of SaveChanges.
                r.Rec.SaveChanges(true, true, true, inoreEvents);
                r.Rec.removeTrace();
            }
            // Reached after both the delete and the undo path.
            r.Rec.DontSaveChanges = false;
        }

        /// <summary>
        /// Only Submitted changes can be retried. Sent ones report as pending and any other status
        /// as already submitted. Records listed in ChangeList.refreshFailedRecords are refused,
        /// with a message naming the change's Description.
        /// </summary>
        public static async Task RetryChange(Record rr, bool silent_mode = false)
        {
            ChangeRecord r = rr as ChangeRecord;
            if (r?.Items == null || r.Items.Count == 0) return;
            if (r.Items[0].Status != Models.Status.Submitted)
            {
                if (!silent_mode)
                    await App.INSTANCE.ShowErrorAndWait(r.Items[0].Status == Models.Status.Sent ? "change_already_pending".translateDictKey() : "change_already_submitted".translateDictKey());
                return;
            }
            if (ChangeList.refreshFailedRecords.Contains(r.Rec))
            {
                if (!silent_mode)
                    await App.INSTANCE.ShowErrorAndWait(string.Format("change_no_father".translateDictKey(), r.Description));
                return;
            }
            // The status update and the related-change resets are committed together.
            Connection.ActiveConnection.RunInTransaction(() =>
            {
                updateItemsStatus(r.Items, Models.Status.Sent);
                // Walks from the changed record up through every ParentRecord, resetting related
                // changes at each level.
                if (r.Rec != null) 
                    for (Record rec = r.Rec; rec != null; rec = rec.ParentRecord)
                        rec.ResetAllRelatedChanges();
            });
            // Connection-level errors and pending-change state are cleared after the transaction,
            // before listeners are told about the update.
            Connection.ActiveConnection.ResetErrors();
            Connection.ActiveConnection.ResetPendingChanges();
            App.OnRecordChanged(new RecordChangedEventArgs(r.Rec, CrudOp.Update, true));

            if (App.INSTANCE.CurrentViewModel is ChangeListViewModel vm)
                vm.rebuild();
        }

        /// <summary>
        /// Issues one UPDATE per Change, keyed by RowId, with the status stored as its integer
        /// value. A null list does nothing.
        /// </summary>
        internal static void updateItemsStatus(List<Change> items, Status status)
        {
            if (items == null) return;
            int status_int = (int)status;
            foreach (var c in items)
                Connection.ActiveConnection.ExecuteNonQuery("update Change set Status = ? where RowId = ?", new object[] { status_int, c.RowId });
        }

        protected override void OnSynchronized(object sender, SynchronizedEventArgs e)
        {
            rebuild();
        }

        protected override void OnRecordChanged(object sender, RecordChangedEventArgs e)
        {
            // Suppressed during UndoAll, which rebuilds once when it finishes.
            if (ignoreRebuild) return;
            rebuild();
        }


        /// <summary>
        /// RecList is cast to ChangeList, and isHistoryIncluded selects open changes only or the
        /// full history.
        /// </summary>
        private void rebuild()
        {
            (RecList as ChangeList).FillList(isHistoryIncluded);
            rebuildItems(true);
        }

        public static async Task SwitchHistoryInclude()
        {
            if (App.INSTANCE.CurrentViewModel is ChangeListViewModel vm)
            {
                //icons
                vm.isHistoryIncluded = !vm.isHistoryIncluded;
                var cmd = vm.RecList?.Commands?.FirstOrDefault(c => c.Name.Equals("ChangeIncludeHistory"));
                // The toggle's menu icon shows ok_mark while history is included and is cleared
                // otherwise.
                if (cmd != null) cmd.MenuItemIcon = vm.isHistoryIncluded ? "ok_mark" : null;
                vm.OnPropertyChanged("MenuItemIcon");
                vm.rebuild();
            }
        }

    } //ChangeListViewModel
}

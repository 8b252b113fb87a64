/*
 * Edits a record list's commands while design mode is on: opening field settings, choosing which
 * commands of a link type are shown, and adding, exchanging and removing commands in the left and
 * right swipe areas. The first element of Items acts as the reference row, and its LeftSwipeItems
 * and RightSwipeItems describe the current swipe layout. In that layout, commands that share a
 * LinkOrder share a column. A column with one command uses Navigate (left) or Link (right), and a
 * shared column pairs Menu with LinkedPanel or Panel with LinkedFragment. Most edits follow the
 * same order: change a CommandLink's LinkType and LinkOrder, sync its design PageRecord through
 * getDesignRecordOfCommand, addDesignCommandRecord or updateRecordCommandLinkType, then call
 * designReorderSwipe and send UpdateVisibleRecordsMessage so the row and the view are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using HtmlAgilityPack;

using PriraLix.MobileErp.Models;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Plugin.Media.Abstractions;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public partial class RecordListViewModel : BaseViewModel, IScanHandle
    {
        /// <summary>
        /// Only acts in design mode. The field's index in the first item's ListFields is used as
        /// the design order, so a field that isn't in that list, or an empty Items, gives -1 and
        /// opens nothing.
        /// </summary>
        internal async Task OpenFieldSettings(ListField listField)
        {
            if (DesignModeEnabled && listField != null)
            {
                int order = (Items?.FirstOrDefault()?.ListFields)?.IndexOf(listField) ?? -1;
                if (order >= 0)
                {
                    await OpenSettingsForDesignItem(order);
                }
            }
        }
        /// <summary>
        /// Returns true when the command is in neither swipe list of the first item, and false when
        /// there are no items at all.
        /// </summary>
        internal override bool DesignDisabledItem(Command cmd)
        {
            bool res = false;
            var li = Items?.FirstOrDefault();
            if (li != null)
            {
                res = !(li.LeftSwipeItems?.Contains(cmd) ?? false) &&
                            !(li.RightSwipeItems?.Contains(cmd) ?? false);
            }
            return res;
        }

        /// <summary>
        /// Clears the cached filtered items before the columns and items are rebuilt without design
        /// mode, so the rebuild doesn't reuse results filtered while design mode was on.
        /// </summary>
        void rebuildToNonDesignMode()
        {
            ResetLastFilteredItems();
            RecList.ResetColumnsAndRebuild(false);
            rebuildItems();
        }

        /// <summary>
        /// Shows a design-only menu of the commands that have the given link type and applies the
        /// user's choice as a difference. For example, with current {A, B} and returned {B, C}, C
        /// is added and A is hidden and removed.
        /// </summary>
        internal override async Task DesignShowMenuOfType(CommandLinkType type)
        {
            // Unsaved design changes block this menu: the user is told to save, and nothing else
            // happens.
            if (DesignChangesExist())
            {
                await App.INSTANCE.ShowErrorAndWait("design_save_changes_message", true);
                return;
            }
            // For non-swipe types, any open swipe in the current list is removed before the menu
            // appears.
            if (!type.IsLeftSwipe() && !type.IsRightSwipe())
            {
                RecordListView.RemoveSwipesInCurrentList();
            }
            Menu commandMenu = new Menu()
            {
                DesignModeOnly = true,
                HasFavoriteMenu = false,
                Title = (!string.IsNullOrEmpty(ToolbarTitle) ? ToolbarTitle : Title) + menuSuffixForType(type),
                IsMainMenu = false,
                Name = RecList.Name,
                reference = RecList.Reference,
                HasReturnTask = true
            };

            // The commands are sorted by LinkOrder so the menu lists them in their current display
            // order.
            var currentCommands = RecList.Commands.Where(c => c != null && c.LinkType == type).OrderBy(c => c.LinkOrder).ToList();
            if (currentCommands == null)
            {
                return;
            }
            commandMenu.Commands = currentCommands;
            var res = await commandMenu.Present();

            // Any result other than a List<Command> leaves the commands unchanged.
            if (!(res is List<Command>))
            {
                return;
            }
            List<CommandLink> currentVisibleCommands = res is List<Command> ? (res as List<Command>).Cast<CommandLink>().ToList() : commandMenu.Commands;

            // Except compares by equality and yields each element once, so a command returned
            // twice is added only once.
            var toAdd = currentVisibleCommands.Except(currentCommands);
            if (toAdd != null)
            {
                foreach (var cmd in toAdd)
                {
                    // Each newly shown command gets AddSeparatorAfter and a design record before
                    // it joins RecList.Commands.
                    cmd.AddSeparatorAfter = true;
                    addDesignCommandRecord(cmd, type, RecList.Name, false);
                    RecList.Commands.Add(cmd);
                }
            }

            var toRemove = currentCommands.Except(currentVisibleCommands);
            if (toRemove != null)
            {
                foreach (var cmd in toRemove)
                {
                    // Removed commands are first marked invisible in their design record and only
                    // then dropped from RecList.Commands.
                    changeDesignVisibility(cmd, false);
                    RecList.Commands.Remove(cmd);
                }
            }

            // The floating-button command list is set back to null after the command set changes,
            // and the view is then refreshed in design mode.
            _floatingButtonCommands = null;
            updateViewDesignMode(true, true);
        }

        protected override void disposeDesignRecords()
        {
            base.disposeDesignRecords();
        }

        /// <summary>
        /// Swaps or moves a command (source) onto another (dst) and rewrites the link types of both
        /// so each swipe column keeps a valid single or paired type. Nothing happens unless both
        /// are CommandLink.
        /// </summary>
        internal override void DesignExchangeCommands(Command source, Command dst)
        {
            if (source is CommandLink srcCmd && dst is CommandLink dstCmd)
            {
                bool updateSrcOrder = true;
                bool isSrcSwipe = srcCmd.LinkType.IsLeftSwipe() || srcCmd.LinkType.IsRightSwipe();
                bool isDstSwipe = dstCmd.LinkType.IsLeftSwipe() || dstCmd.LinkType.IsRightSwipe();
                bool needToUpdateForSwipe = isSrcSwipe || isDstSwipe;
                bool updateDstOrder = false;
                if (needToUpdateForSwipe)
                {
                    // isSwitch is true only when both commands sit in the currently open swipe
                    // list and their types form a pair or are the same paired type.
                    bool isSwitch = isForSwitch(srcCmd, dstCmd);
                    var srcType = srcCmd.LinkType;
                    var srcOrder = srcCmd.LinkOrder;

                    // When dst's swipe list exists, the move is a switch and the reference row
                    // reports 6 swipe columns on dst's side, an error is shown and nothing
                    // changes.
                    if ((dstCmd.LinkType.IsLeftSwipe() ? Items.FirstOrDefault().LeftSwipeItems : Items.FirstOrDefault().RightSwipeItems) != null &&
                        isSwitch && ListCell.getswipeColumns(Items.FirstOrDefault(), dstCmd.LinkType.IsLeftSwipe()) == 6)
                    {
                        App.INSTANCE.ShowErrorAndWait("no_more_space_for_command");
                        return;
                    }
                    else
                    {
                        // For a move that isn't a switch, both commands are recorded as deleted
                        // from their current swipe spots, and the command that shared src's column
                        // is turned into a single-command column.
                        if (!isSwitch)
                        {
                            deactivateSwipeCommands(srcCmd, dstCmd);
                            changeSecondCommand(srcType, srcOrder, srcCmd);
                        }
                    }
                    // This simplifies to isSrcSwipe == isDstSwipe. Inside this block at least one
                    // side is a swipe, so it is true only when both are swipes. Moving between a
                    // swipe and a non-swipe command gives false.
                    updateSrcOrder = (!isDstSwipe || isSrcSwipe) && !(!isDstSwipe && isSrcSwipe);
                    if (!updateSrcOrder)
                    {
                        // When false, a fresh copy of src with its old type and order is edited
                        // and registered in OriginalCommands. The original src object keeps its
                        // previous type and order.
                        srcCmd = new CommandLink(srcCmd.Name)
                        {
                            LinkType = srcType,
                            LinkOrder = srcOrder
                        };
                        RecList.OriginalCommands.Add(srcCmd);
                    }
                    // The order of dst changes only for a swipe-to-swipe exchange where dst is in
                    // a paired column, meaning its type is neither Navigate nor Link.
                    updateDstOrder = isDstSwipe && isSrcSwipe && dstCmd.LinkType != CommandLinkType.Navigate && !(dstCmd.LinkType == CommandLinkType.Link);
                    // Argument order matters: updateDstOrder fills the isSwitch parameter, and
                    // isSrcSwipe fills updateSrcOrder.
                    updateDesignSwipeCommands(srcCmd, dstCmd, updateDstOrder, isSrcSwipe);
                    // A copied src still needs its own design record, created here if
                    // getDesignRecordOfCommand finds none.
                    if (!updateSrcOrder && getDesignRecordOfCommand(srcCmd) == null)
                    {
                        addDesignCommandRecord(srcCmd, srcCmd.LinkType, RecList?.Name, true);
                    }
                }
                // The third argument is true when a copy was made or dst's order was rewritten.
                designChangeCommandsOrder(srcCmd, dstCmd, !updateSrcOrder || updateDstOrder);
                if (dstCmd.LinkType == CommandLinkType.FloatingMenu)
                {
                    _floatingButtonCommands = null;
                }
                // The swipe items are rebuilt for dst's side only, and then the visible records
                // are told to refresh.
                designReorderSwipe(dstCmd.LinkType);

                MessagingCenter.Send<RecordListViewModel>(this, UpdateVisibleRecordsMessage);
            }
        }

        /// <summary>
        /// Returns true when the two link types are complementary (Menu with LinkedPanel, Panel
        /// with LinkedFragment) or are equal and neither Navigate nor Link, and both commands are
        /// in the swipe list of the side that is currently open. For example, Navigate with
        /// Navigate gives false, and so does a pair where only one command is open.
        /// </summary>
        private bool isForSwitch(CommandLink srcCmd, CommandLink dstCmd)
        {
            if (srcCmd == null || dstCmd == null)
            {
                return false;
            }
            bool switchTypes = false;
            if ((srcCmd.LinkType == CommandLinkType.Menu && dstCmd.LinkType == CommandLinkType.LinkedPanel) ||
                (srcCmd.LinkType == CommandLinkType.LinkedPanel && dstCmd.LinkType == CommandLinkType.Menu) ||
                (srcCmd.LinkType == CommandLinkType.Panel && dstCmd.LinkType == CommandLinkType.LinkedFragment) ||
                (srcCmd.LinkType == CommandLinkType.LinkedFragment && dstCmd.LinkType == CommandLinkType.Panel) ||
                ((srcCmd.LinkType == dstCmd.LinkType) && srcCmd.LinkType != CommandLinkType.Navigate && !(srcCmd.LinkType == CommandLinkType.Link)))
            {
                switchTypes = true;
            }
            var swipeItems = (ListCell.currentSwipeState == SwipeState.LeftSwipe ? Items?.FirstOrDefault()?.LeftSwipeItems : Items?.FirstOrDefault()?.RightSwipeItems);
            return switchTypes && swipeItems != null && swipeItems.Contains(srcCmd) && swipeItems.Contains(dstCmd);
        }

        /// <summary>
        /// If either command is null, neither one is deactivated.
        /// </summary>
        private void deactivateSwipeCommands(CommandLink src, CommandLink dst)
        {
            if (src != null && dst != null)
            {
                deactivateSwipeCommand(src);
                deactivateSwipeCommand(dst);
            }
        }

        /// <summary>
        /// Acts only on a command in the currently open swipe list. The deleted entry is a detached
        /// copy with the same name, order and type, so the caller's object keeps its own values.
        /// The copy's design record is found or created, set invisible, and added to the deleted
        /// commands.
        /// </summary>
        private void deactivateSwipeCommand(CommandLink origCmd)
        {
            if (origCmd == null)
            {
                return;
            }
            var swipeItems = ListCell.currentSwipeState == SwipeState.LeftSwipe ? Items?.FirstOrDefault()?.LeftSwipeItems : Items?.FirstOrDefault()?.RightSwipeItems;
            if (swipeItems == null || !swipeItems.Contains(origCmd))
            {
                return;
            }
            CommandLink cmd = new CommandLink(origCmd.Name)
            {
                LinkOrder = origCmd.LinkOrder,
                LinkType = origCmd.LinkType
            };
            string listName = RecList?.Name;
            PageRecord rec = getDesignRecordOfCommand(cmd);
            if (rec == null)
            {
                rec = createDesignCommandRecord(cmd, listName, false);
            }
            if (rec != null)
            {
                changeDesignVisibility(rec, cmd, false);
                addToDeletedCommands(cmd, rec, listName);
            }
        }

        /// <summary>
        /// Runs only for the four paired types. It looks on that side for the one command whose
        /// LinkOrder equals order, leaving out srcCmd. If exactly one is found, it is replaced by a
        /// new single-type command in the same column. For example, if column 2 held Menu X and
        /// LinkedPanel Y and Y leaves, X is swapped for a Navigate X at order 2.
        /// </summary>
        private void changeSecondCommand(CommandLinkType type, int order, CommandLink srcCmd = null)
        {
            if (!(type == CommandLinkType.Panel || type == CommandLinkType.LinkedFragment || type == CommandLinkType.LinkedPanel || type == CommandLinkType.Menu))
            {
                return;
            }
            bool isLeft = type.IsLeftSwipe();
            var swipeItems = isLeft ? Items.FirstOrDefault().LeftSwipeItems : Items.FirstOrDefault().RightSwipeItems;
            var swipeFiltered = swipeItems?.Where(ch => ch is CommandLink cmd && cmd.LinkOrder == order);
            if (srcCmd != null)
            {
                swipeFiltered = swipeFiltered?.Except(new List<object>() { srcCmd });
            }
            // Zero or more than one match means the column isn't a clean pair, so it is left
            // alone.
            var opCmd = swipeFiltered?.Count() == 1 ? swipeFiltered?.FirstOrDefault() as CommandLink : null;
            if (opCmd == null)
            {
                return;
            }
            var newCmd = new CommandLink(opCmd.Name)
            {
                LinkOrder = order,
                LinkType = isLeft ? CommandLinkType.Navigate : CommandLinkType.Link,
            };
            // The old object is deactivated and removed from OriginalCommands before its
            // replacement is added with a record and an order, so the list doesn't hold both at
            // once.
            deactivateSwipeCommand(opCmd);
            RecList.OriginalCommands.Remove(opCmd);
            addDesignCommandRecord(newCmd, newCmd.LinkType, RecList?.Name, true);
            RecList.OriginalCommands.Add(newCmd);
            updateRecordCommandOrder(newCmd, RecList.Name);
        }

        /// <summary>
        /// Puts src into dst's column and retypes both. A single-type target (Navigate or Link)
        /// makes src the first half of a pair (Menu or Panel). Otherwise src copies dst's type.
        /// designSwipeWasUpdated marks that the swipe layout changed.
        /// </summary>
        private void updateDesignSwipeCommands(CommandLink srcCmd, CommandLink dstCmd, bool isSwitch, bool updateSrcOrder)
        {
            if ((srcCmd == null) || (dstCmd == null))
            {
                return;
            }
            designSwipeWasUpdated = true;
            bool dstIsLeft = dstCmd.LinkType.IsLeftSwipe(), dstIsRight = dstCmd.LinkType.IsRightSwipe();
            var srcOrder = srcCmd.LinkOrder;
            var srcType = srcCmd.LinkType;
            var swipeItems = dstIsLeft ? Items.FirstOrDefault().LeftSwipeItems : (dstIsRight ? Items.FirstOrDefault().RightSwipeItems : null);
            var dstType = (dstIsLeft && dstCmd.LinkType == CommandLinkType.Navigate) ? CommandLinkType.Menu :
                (dstIsRight && dstCmd.LinkType == CommandLinkType.Link) ? CommandLinkType.Panel : dstCmd.LinkType;
            changeCommandLinkType(srcCmd, dstType);

            // src takes dst's column. srcOrder keeps the old column so it can be cleaned up below.
            srcCmd.LinkOrder = dstCmd.LinkOrder;
            if (inSwipeItems(swipeItems, srcCmd, dstCmd))
            {
                // For a switch, dst moves into src's old column and type. Otherwise dst becomes
                // the complement of src's new type. For example, if src became Menu, dst becomes
                // LinkedPanel.
                if (isSwitch)
                {
                    dstCmd.LinkOrder = srcOrder;
                    dstCmd.LinkType = srcType;
                }
                else
                {
                    dstCmd.LinkType = dstCmd.LinkType.IsLeftSwipe() ? (srcCmd.LinkType == CommandLinkType.Menu ? CommandLinkType.LinkedPanel : CommandLinkType.Menu) :
                                                                            (srcCmd.LinkType == CommandLinkType.Panel ? CommandLinkType.LinkedFragment : CommandLinkType.Panel);
                }
            }
            else
            {
                // When dst is outside the swipe list, a single dst becomes its linked counterpart
                // (Link to LinkedFragment, Navigate to LinkedPanel). A paired dst is pushed to
                // MaxOrderNumber and hidden.
                if (dstCmd.LinkType == CommandLinkType.Link || dstCmd.LinkType == CommandLinkType.Navigate)
                {
                    dstCmd.LinkType = dstCmd.LinkType == CommandLinkType.Link ? CommandLinkType.LinkedFragment : CommandLinkType.LinkedPanel;
                }
                else if (dstCmd.LinkType == CommandLinkType.Menu || dstCmd.LinkType == CommandLinkType.LinkedFragment || dstCmd.LinkType == CommandLinkType.Panel || dstCmd.LinkType == CommandLinkType.LinkedPanel)
                {
                    dstCmd.LinkOrder = MaxOrderNumber;
                    changeDesignVisibility(dstCmd, false);
                }
            }

            // A command left alone in src's old column is switched to the single type.
            if (updateSrcOrder)
            {
                updateLinkTypeIfAlone(swipeItems, srcOrder);
            }
            updateRecordCommandLinkType(srcCmd);
            updateRecordCommandLinkType(dstCmd);
        }

        /// <summary>
        /// Does nothing when the type already matches. Otherwise it updates only an existing design
        /// record and doesn't create one.
        /// </summary>
        private void changeCommandLinkType(CommandLink srcCmd, CommandLinkType srcLinkType)
        {
            if (srcCmd != null && srcLinkType != srcCmd.LinkType)
            {
                srcCmd.LinkType = srcLinkType;
                updateRecordCommandLinkType(srcCmd, false);
            }
        }

        /// <summary>
        /// When a design record exists, it is rebuilt and stored in designCurrentCommands with the
        /// current link type, visibility set to true and ShowOrder. With needToCreate, the
        /// link-type property is also written through updatePropertyCommandRecord.
        /// </summary>
        private void updateRecordCommandLinkType(CommandLink cmd, bool needToCreate = true)
        {
            if (cmd == null)
            {
                return;
            }
            if (getDesignRecordOfCommand(cmd) != null)
            {
                var rec = createDesignCommandRecord(cmd, RecList?.Name, true);
                designCurrentCommands[cmd] = rec;
                setFieldPendingValue(rec, CommandLinkTypeColumnName, cmd.LinkType.ToStringLinkType(), LinkTypeColumnName);
                changeDesignVisibility(rec, cmd, true);
                setFieldPendingValue(rec, "ShowOrder", cmd.LinkOrder, DesignOrdColumnName);
            }
            if (needToCreate)
            {
                updatePropertyCommandRecord(cmd, RecList?.Name, CommandLinkTypeColumnName, cmd.LinkType.ToStringLinkType(), LinkTypeColumnName);
            }
        }

        /// <summary>
        /// Only when exactly one command remains at srcOrder is it converted to Navigate (left) or
        /// Link (right). Its record is updated only if the type actually changes.
        /// </summary>
        private void updateLinkTypeIfAlone(List<object> swipeItems, int srcOrder)
        {
            var opCmds = swipeItems?.Where(c => c is CommandLink clm && clm.LinkOrder == srcOrder);
            if (opCmds != null && opCmds.Count() == 1)
            {
                var opCmd = opCmds.FirstOrDefault() as CommandLink;
                if (opCmd != null)
                {
                    CommandLinkType newType = opCmd.LinkType.IsLeftSwipe() ? CommandLinkType.Navigate : CommandLinkType.Link;
                    if (opCmd.LinkType != newType)
                    {
                        opCmd.LinkType = newType;
                        updateRecordCommandLinkType(opCmd);
                    }
                }
            }
        }

        /// <summary>
        /// True when both commands are in the list. If only one is listed, the result depends on
        /// whether some listed command shares that command's LinkOrder. If neither is listed, both
        /// orders must appear among the listed commands.
        /// </summary>
        private bool inSwipeItems(List<object> swipeItems, CommandLink src, CommandLink dst)
        {
            if (swipeItems == null)
            {
                return false;
            }

            bool baseRes = swipeItems.Contains(src) && swipeItems.Contains(dst);
            if (!baseRes)
            {
                var swipeCmds = swipeItems.Cast<CommandLink>()?.ToList();
                if (swipeCmds != null)
                {
                    baseRes = swipeItems.Contains(src) ? swipeCmds.Any(d => src.LinkOrder == d.LinkOrder) :
                        swipeItems.Contains(dst) ? swipeCmds.Any(d => dst.LinkOrder == d.LinkOrder) :
                        swipeCmds.Any(d => d.LinkOrder == src.LinkOrder) && swipeCmds.Any(d => d.LinkOrder == dst.LinkOrder);
                }
            }
            return baseRes;
        }

        /// <summary>
        /// For swipe targets, the command starts as the first half of a pair (Menu for left, Panel
        /// for right). Other types are kept as given. A design record is created when none exists.
        /// </summary>
        internal override void DesignAddCommand(Command source, CommandLinkType type, Command NextCommand = null)
        {
            if (source is CommandLink cmd)
            {
                cmd.LinkType = type.IsLeftSwipe() ? CommandLinkType.Menu : (type.IsRightSwipe() ? CommandLinkType.Panel : type);
                if (getDesignRecordOfCommand(cmd) == null)
                {
                    addDesignCommandRecord(cmd, cmd.LinkType, RecList.Name, false);
                    getDesignRecordOfCommand(cmd);
                }
                // Swipe commands are ordered relative to NextCommand, which may be null when it
                // isn't a CommandLink.
                if (type.IsLeftSwipe() || type.IsRightSwipe())
                {
                    designChangeCommandsOrder(cmd, NextCommand as CommandLink, false);
                }
                if (type == CommandLinkType.FloatingMenu)
                {
                    _floatingButtonCommands = null;
                }
                designReorderSwipe(cmd.LinkType);
                // The command is marked visible and the view is refreshed, including for non-swipe
                // types.
                changeDesignVisibility(cmd, true);
                updateViewDesignMode(true, true);
            }
        }

        /// <summary>
        /// If the user picks no command, or the list has no items, nothing happens.
        /// </summary>
        internal override async Task DesignAddCommandOfType(CommandLinkType type)
        {
            var cmd = await DesignChooseNewCommandOfType(type);
            if (cmd != null)
            {
                var item = Items.FirstOrDefault();
                if (item != null)
                {
                    // A command that the reference row rejects is not added. The user sees its
                    // ReasonForNotDisplaying, or the computed reason when that text is null or
                    // empty.
                    if (item.SwipeIsvalid(cmd))
                    {
                        DesignAddCommand(cmd, true);
                    }
                    else
                    {
                        var msg = cmd.ReasonForNotDisplaying;
                        if (string.IsNullOrEmpty(msg))
                        {
                            msg = cmd.getReasonForNotDisplaying();
                        }
                        await App.INSTANCE.ShowErrorAndWait(msg, true);
                    }
                }
            }
        }

        internal void DesignAddSwipeCommand(Command cmd, int position, CommandLinkType type, bool added = false)
        {
            // The work runs later after a one-millisecond delay, so callers return before the
            // list changes; the UI calls inside run on the main thread.
            Task.Run(async () =>
            {
                await Task.Delay(1);
                Device.BeginInvokeOnMainThread(() => _designAddSwipeCommand(cmd, position, type, added));
            });
        }
        /// <summary>
        /// When added is true, a new CommandLink with the same name is placed and the passed object
        /// stays untouched. Otherwise the passed command itself is moved.
        /// </summary>
        private void _designAddSwipeCommand(Command cmd, int position, CommandLinkType type, bool added = false)
        {
            if (cmd is CommandLink oCmd)
            {
                if (added)
                {
                    oCmd = new CommandLink(cmd.Name);
                }
                if (type.IsLeftSwipe() || type.IsRightSwipe())
                {
                    bool isLeft = type.IsLeftSwipe();
                    var li = Items.FirstOrDefault();
                    var swipeItems = isLeft ? li.LeftSwipeItems : li.RightSwipeItems;
                    // A command that isn't already in that side's list is refused when the
                    // reference row reports 3 swipe columns on that side.
                    if (swipeItems != null && !swipeItems.Contains(cmd) && ListCell.getswipeColumns(li, isLeft) == 3)
                    {
                        App.INSTANCE.ShowErrorAndWait("no_more_space_for_command");
                        return;
                    }
                    // A command dropped at a position starts as a single-command column (Navigate
                    // or Link).
                    type = type.IsLeftSwipe() ? CommandLinkType.Navigate : CommandLinkType.Link;
                    // This must run while oCmd still has its old paired type, because it reads
                    // that type to find and reset the partner left behind. After the next line the
                    // type is always single.
                    changeTypeForSameInColumns(oCmd, added);
                    oCmd.LinkType = type;
                    oCmd.LinkOrder = position;
                    if (added)
                    {
                        RecList.OriginalCommands.Add(oCmd);
                    }

                    designSwipeWasUpdated = true;
                    if (added)
                    {
                        // Only new copies need a fresh design record and explicit visibility.
                        // Moved commands already have a record.
                        addDesignCommandRecord(oCmd, oCmd.LinkType, RecList.Name, true);
                        changeDesignVisibility(oCmd, true);
                    }
                    designChangeCommandsOrder(oCmd, oCmd, false);
                    designReorderSwipe(oCmd.LinkType);
                }
                // The refresh message is sent even when the type isn't a swipe type and nothing
                // changed.
                MessagingCenter.Send<RecordListViewModel>(this, UpdateVisibleRecordsMessage);
            }
        }

        /// <summary>
        /// Newly added commands and single-type commands leave no partner behind. For a paired
        /// command, the other command on the same side with the same LinkOrder becomes single when
        /// SwipeOnSameLine accepts the two types.
        /// </summary>
        private void changeTypeForSameInColumns(CommandLink srcCmd, bool added)
        {
            if (added)
            {
                return;
            }
            if (!(srcCmd.LinkType == CommandLinkType.LinkedFragment ||
                srcCmd.LinkType == CommandLinkType.LinkedPanel ||
                srcCmd.LinkType == CommandLinkType.Menu ||
                srcCmd.LinkType == CommandLinkType.Panel))
            {
                return;
            }
            bool isLeft = srcCmd.LinkType.IsLeftSwipe();
            var otherCmd = (isLeft ? Items?.FirstOrDefault().LeftSwipeItems : Items?.FirstOrDefault().RightSwipeItems)
                .FirstOrDefault(i => i is CommandLink ocmd && ocmd != srcCmd && ocmd.LinkOrder == srcCmd.LinkOrder &&
                (isLeft ? ocmd.LinkType.IsLeftSwipe() : ocmd.LinkType.IsRightSwipe())) as CommandLink;
            if (otherCmd != null && otherCmd.LinkType.SwipeOnSameLine(srcCmd.LinkType))
            {
                otherCmd.LinkType = isLeft ? CommandLinkType.Navigate : CommandLinkType.Link;
            }
        }

        /// <summary>
        /// The type argument isn't read. The command's own LinkType decides whether it is a swipe
        /// command.
        /// </summary>
        internal void DesignRemoveSwipeCommand(Command cmd, CommandLinkType type)
        {
            if (cmd is CommandLink oCmd)
            {
                if (oCmd.LinkType.IsLeftSwipe() || oCmd.LinkType.IsRightSwipe())
                {
                    int curOrder = oCmd.LinkOrder;
                    var curType = oCmd.LinkType;
                    // The order is set to 0 before changeSecondCommand filters by the old order.
                    // That way the removed command no longer matches its old column (unless that
                    // order was 0), and the partner can be counted as the only match.
                    oCmd.LinkOrder = 0;
                    designSwipeWasUpdated = true;
                    PageRecord rec = getDesignRecordOfCommand(oCmd);
                    // In practice a missing record is always created here, because the inner
                    // branch also requires rec to be non-null. If the record still can't be
                    // created, the failure is logged and the removal continues with a null record.
                    if (rec == null)
                    {
                        if (isNewAddedCommand(oCmd) && rec != null)
                        {
                            if (!designCurrentCommands.ContainsKey(oCmd))
                            {
                                designCurrentCommands[oCmd] = rec;
                            }
                        }
                        else
                        {
                            addDesignCommandRecord(oCmd, oCmd.LinkType, RecList.Name, false);
                            rec = getDesignRecordOfCommand(oCmd);
                            if (rec == null)
                            {
                                Logger.AddMessageToLog("Trying to remove command: " + cmd.Name + ", but couldn't create record for it");
                            }
                        }
                    }
                    addToDeletedCommands(oCmd, rec);
                    // The remaining partner in the old column is converted to a single-command
                    // type before the swipe items are rebuilt and the command is hidden.
                    changeSecondCommand(curType, curOrder);
                    designReorderSwipe(curType);
                    changeDesignVisibility(oCmd, false);
                }
                MessagingCenter.Send<RecordListViewModel>(this, UpdateVisibleRecordsMessage);
            }
        }

        /// <summary>
        /// Asks the reference row to rebuild its left or right swipe items. It does nothing when
        /// Items is null or empty.
        /// </summary>
        private void designReorderSwipe(CommandLinkType type)
        {
            var li = Items?.FirstOrDefault();
            li?.UpdateSwipeItems(type.IsLeftSwipe());
        }
    }
}

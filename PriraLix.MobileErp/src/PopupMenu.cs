/*
 * Static front for the platform loading overlay resolved through DependencyService. Calls made off
 * the main thread are queued onto it with Device.BeginInvokeOnMainThread. The static state is
 * shared by all callers: lastTitle remembers the title for restoring, and LoadingCanceled stops a
 * queued delayed show. ignore lets DontShow suppress a pending delayed show, and noDelayedLoading
 * turns delayed showing off.
 */
using System;
using System.Threading.Tasks;
using PriraLix.MobileErp.Models;
using Xamarin.Forms;

namespace PriraLix.MobileErp
{
    public static class PopupMenu
    {
        /// <summary>
        /// Set by DontShow and read once the delay in ShowLoadingDelayed ends; it is cleared both
        /// before and after that wait.
        /// </summary>
        static bool ignore;
        public static void DontShow() => ignore = true;

        /// <summary>
        /// Cleared by HideLoading, so ResetPreviousOrHide hides when nothing was remembered.
        /// </summary>
        static string lastTitle;

        /// <summary>
        /// A delayed call leaves LoadingCanceled as it is, so a cancel made during the wait still
        /// holds.
        /// </summary>
        public static void ShowLoading(string title, bool fromDelayed = false, bool updateLastTitle = true) 
        {

            if (updateLastTitle)
            {
                lastTitle = title;
            }

            if (!fromDelayed)
            {
                LoadingCanceled = false;
            }

            if (!App.IsMainThread)
            {
                Device.BeginInvokeOnMainThread(new System.Action(() =>
                {
                    // Checked again inside the queued action, so a cancel set after queuing still
                    // stops the show. A main-thread call from a delayed show skips this check.
                    if (fromDelayed && LoadingCanceled)
                    {
                        return;
                    }

                    DependencyService.Get<IPopupMenu>().ShowLoading(title);
                }));
            }
            else
            {
                DependencyService.Get<IPopupMenu>().ShowLoading(title);
            }
        }

        static bool noDelayedLoading;
        public static void PreventDelayedLoading(bool val) => noDelayedLoading = val;

        public static void HideLoading()
        {
            if (!App.IsMainThread)
            {
                Device.BeginInvokeOnMainThread(new System.Action(() =>  { DependencyService.Get<IPopupMenu>().HideLoading(); }));
            }
            else
            {
                DependencyService.Get<IPopupMenu>().HideLoading();
            }

            lastTitle = null;
        }

        public static void SetLoadingTitle(string title = null) 
        {
            if (!App.IsMainThread)
            {
                Device.BeginInvokeOnMainThread(new System.Action(() =>
                {
                    setLoadingTitle(title);
                }));
            }
            else
            {
                setLoadingTitle(title);
            }

        }

        /// <summary>
        /// With no title, it restores lastTitle unless that is empty or starts with the first 10
        /// characters of the sending label. In those cases it shows the sync message. If the
        /// sending label has 10 characters or fewer, the prefix is empty, every title matches, and
        /// the sync message is always used.
        /// </summary>
        public static void setLoadingTitle(string title = null)
        {
            if (string.IsNullOrEmpty(title))
            {
                var sendingPartOfLabel = Translate.getTranslation("sending_files_label");
                var downloadingPartOfLabel = Translate.getTranslation("download_files_label");
                sendingPartOfLabel = sendingPartOfLabel?.Length > 10 ? sendingPartOfLabel.Substring(0, 10) : string.Empty;
                title = string.IsNullOrEmpty(lastTitle) || lastTitle.StartsWith(sendingPartOfLabel) ? TranslateExtensions.translateDictKey("sync_msg") : lastTitle;
            }

            lastTitle = title;

            DependencyService.Get<IPopupMenu>().SetLoadingTitle(title);
        }

        /// <summary>
        /// Hides the overlay when no title is remembered. Otherwise it restores the remembered
        /// title, or the sync message.
        /// </summary>
        public static void ResetPreviousOrHide()
        {
            if(string.IsNullOrEmpty(lastTitle))
            {
                HideLoading();
                return;
            }

            SetLoadingTitle();
        }

        /// <summary>
        /// Fire-and-forget: it waits the given time on a worker task, then shows the overlay unless
        /// DontShow was called or the token was cancelled. Cancellation and any other exception are
        /// swallowed. When PreventDelayedLoading(true) is in force, it only resets the cancel flag
        /// and returns.
        /// </summary>
        public static async void ShowLoadingDelayed(string title, int milliseconds, System.Threading.CancellationToken cancel)
        {
            ResetLoadingCancel();
            if(noDelayedLoading)
            {
                return;
            }

            ignore = false;
            try
            {
                await Task.Run(async () =>
                {
                    cancel.ThrowIfCancellationRequested();
                    await Task.Delay(milliseconds);
                    cancel.ThrowIfCancellationRequested();

                    if (!ignore)
                    {
                        ShowLoading(title, fromDelayed:true);
                    }
                    ignore = false;
                }, cancel);
            }
            catch (Exception)
            {
            }
        }

        public static bool IsVisble => DependencyService.Get<IPopupMenu>().Visible;

        public static bool LoadingCanceled { get; internal set; }

        public static void ResetLoadingCancel() => LoadingCanceled = false;

        public static void Relayout()
        {
            if (App.IsMainThread)
            {
                DependencyService.Get<IPopupMenu>().Relayout();
            }
            else
            {
                Device.BeginInvokeOnMainThread(new System.Action(() => { DependencyService.Get<IPopupMenu>().Relayout(); }));
            }
        }
    }
}

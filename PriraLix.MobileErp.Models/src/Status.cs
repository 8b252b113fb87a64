using System;

namespace PriraLix.MobileErp.Models
{
    /// <summary>
    /// Sync status of a change (stored in Change.Status) and the display status of records and
    /// views derived from it.
    /// </summary>
    // Flags: the code tests HasFlag, ORs Pending | Error, purges "Status = 8" (Done) and keeps "Status != 2" (Error).
    [Flags]
    public enum Status
    {
        None = 0,
        Pending = 1,
        Error = 2,
        Processing = 4,
        Done = 8,
        Deleted = 16,
        PendingNew = 32,
        RefreshPending = 64,
        New = 128,
        NewInCatalog = 256,
        UpdatedInCatalog = 512,
        Added = 1024,
        Changed = 2048,
        Invalid = 4096,
        InProcess = 8192,
        Report = 16384,
        ManualSynchronizationRequired = 32768,

        NONE = None,
        Normal = None,
        Ok = None,
        OK = None,
        Original = None,
        Undefined = None,
        Default = None,
        PENDING = Pending,
        UNSENT = Pending,
        NotPosted = Pending,
        Sent = Pending,
        ReadyToSend = Pending,
        NeverTryToSend = Pending,
        PendingDependency = Pending,
        PendingChange = Pending,
        PendingUpdate = Pending,
        UpdatePending = Pending,
        DataUpdatePending = Pending,
        ERROR = Error,
        PostFailed = Error,
        Submitted = Error,
        DataError = Error,
        PROCESSING = Processing,
        DataUpdating = Processing,
        SentSuccessfully = Done,
        INCOMING = Deleted,
        NEW_PENDING = PendingNew,
        PendingCreation = PendingNew,
        InsertPending = PendingNew,
        DataInsertPending = PendingNew,
        NewInSession = New
    }
}

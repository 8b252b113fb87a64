using System;
using PriraLix.MobileErp.Models;

namespace PriraLix.MobileErp
{
  /// <summary>
  /// Carries record changed event data
  /// </summary>
  public class RecordChangedEventArgs : EventArgs
  {
    public Record Record { get; private set; }
    public CrudOp Op { get; private set; }
    public bool ToSort { get; private set; }
    public bool ToRebuild { get; private set; }
    public bool UpdatingCatalog { get; private set; }

    public RecordChangedEventArgs(Record r, CrudOp op, bool toSort = true, bool updating_catalog = false)
    {
      Record = r;
      Op = op;
      ToSort = toSort;
      UpdatingCatalog = updating_catalog;
      // Only Create and Update require a rebuild; all other operations leave ToRebuild false.
      ToRebuild = op == CrudOp.Create || op == CrudOp.Update;
    }
  }

  /// <summary>
  /// Carries with it synchronized/report updated event data
  /// </summary>
  public class SynchronizedEventArgs : EventArgs
  {
    /// <summary>
    /// New sync data
    /// </summary>
    public SyncData DataSet { get; private set; }
    /// <summary>
    /// Settable after construction so handlers can change it.
    /// </summary>
    public bool ReportOnly {get; set;}
    /// <summary>
    /// The navigation stack should be invalidated
    /// </summary>
    public Boolean NavigationStackInvalid { get; set; }

    public string ConnectionId { get; private set; }
    public bool IsAppStarting { get; private set; }

    public SynchronizedEventArgs(SyncData sd, bool reportOnly = false, bool isAppStarting = false)
    {
      DataSet = sd;
      ReportOnly = reportOnly;
      NavigationStackInvalid = false;
      // ConnectionId stays null when no active, valid connection exists at the time the event data
      // is created.
      if (Connection.IsActiveAndValid)
        ConnectionId = Connection.ActiveConnection.Id;
      IsAppStarting = isAppStarting;
    }
  }
}

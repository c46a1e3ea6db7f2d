/*
 * Keeps a view model subscribed to a server feed of trip updates for one board and passes each
 * message to abstract handlers that subclasses implement. The constructor opens the listener and
 * keeps the cancellation source it returns, and Dispose or the finalizer cancels it. Each incoming
 * batch is filtered by status. UPDATE_STATUS messages go straight to the handlers on the UI
 * thread, while UPDATE_TRIP messages first fetch the full trips from the server. UpdateStatus
 * sends status changes the other way and retries until the server accepts them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using AzureRemoteService;

using XamlViewModel.Wpf;

using Protocol.Data;

using Ids;

using Utils;

using Windows = Utils.Windows;

namespace ViewModels.BaseViewModels
{
  public abstract class AMessagingViewModel: ViewModelBase, IDisposable
  {
    /// <summary>
    /// Pause between retries of a failed server call. In the update listener it blocks the calling thread.
    /// </summary>
    protected const int ERROR_TIMEOUT_MS = 10000;
    /// <summary>
    /// Time-to-live for the listener subscription, in hours; the constructor converts it to text
    /// before passing it on.
    /// </summary>
    protected const int DEFAULT_TIME_TO_LIVE_IN_HOURS = 1;

    /// <summary>
    /// Default filter: the statuses of trips on a board, and DELETED, which takes a trip off it.
    /// Messages carrying any other status are dropped before any action is taken.
    /// </summary>
    protected static readonly STATUS[] AllStatusFilters = new[]
                                                          {
                                                            STATUS.NEW,
                                                            STATUS.ACTIVE,
                                                            STATUS.DISPATCHED,
                                                            STATUS.PICKED_UP,
                                                            STATUS.DELIVERED,
                                                            STATUS.DELETED
                                                          };

    /// <summary>
    /// Cancellation source returned by the listener. It stays null in design mode and is set to
    /// null once cancelled, so a second Dispose call does nothing.
    /// </summary>
    private CancellationTokenSource Token;

    protected readonly string Board;
    /// <summary>
    /// Statuses this instance acts on; the constructor falls back to AllStatusFilters when it is
    /// given null.
    /// </summary>
    protected readonly STATUS[] Filters;
    /// <summary>
    /// Subscriber name built once in the constructor from the current user name and the UTC day and
    /// time.
    /// </summary>
    protected readonly string UserName;

    /// <summary>
    /// Called on the UI thread for each trip fetched after an UPDATE_TRIP message, unless that
    /// trip's Status1 is DELETED.
    /// </summary>
    protected abstract void OnUpdateTrip(Trip trip);
    /// <summary>
    /// Called on the UI thread for each removed trip id, from either kind of message.
    /// </summary>
    protected abstract void OnRemoveTrip(string tripId);
    /// <summary>
    /// Called on the UI thread for each trip id in an UPDATE_STATUS message whose status is not
    /// DELETED.
    /// </summary>
    protected abstract void OnUpdateStatus(string tripId, STATUS status, STATUS1 status1, STATUS2 status2, bool receivedByDevice, bool readByDriver);

    /// <summary>
    /// Does the same work whether it is reached from Dispose or from the finalizer: it cancels the
    /// listener once and clears the token.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (Token != null)
      {
        Azure.Client.CancelTripUpdateListen(Token);
        Token = null;
      }
    }

    /// <summary>
    /// Covers instances that are never disposed, so their listener is still cancelled.
    /// </summary>
    ~AMessagingViewModel()
    {
      Dispose(false);
    }

    /// <summary>
    /// Does nothing for an empty id list. Otherwise it retries every 10 s with no limit until the
    /// request succeeds, so a caller awaiting it may never resume while the server fails. Only
    /// DELETED and DISPATCHED are logged.
    /// </summary>
    protected async Task UpdateStatus(string program, STATUS status, STATUS1 status1, STATUS2 status2, List<string> tripIds, string driver = "", TripUpdateStatus.BROADCAST broadcast = TripUpdateStatus.BROADCAST.NONE, TripUpdateStatusBase.DEVICE_STATUS deviceStatus = TripUpdateStatusBase.DEVICE_STATUS.UNSET)
    {
      if (tripIds.Count > 0)
      {
        while (true)
        {
          try
          {
            // The request carries every argument unchanged. If it throws, control goes to the
            // catch and the whole request is sent again.
            await Azure.Client.RequestUpdateTripStatus(new TripUpdateStatus {Program        = program,
                                                                          DeviceStatus   = deviceStatus,
                                                                          Status         = status,
                                                                          Status1        = status1,
                                                                          Status2        = status2,
                                                                          Broadcast      = broadcast,
                                                                          Driver         = driver,
                                                                          TripIdList     = tripIds});

            // Used only in the log lines; for example, ids "a" and "b" join to "a, b".
            string TripIds = string.Join(", ", tripIds);
            switch (status)
            {
              case STATUS.DELETED:            Windows.Logging.WriteLogLine("DELETED Trips: " + TripIds); break;
              case STATUS.DISPATCHED:         Windows.Logging.WriteLogLine("Trips: " + TripIds + " - Assigned to driver: " + driver); break;
            }

            // The loop is left only after the request succeeded and the log line was written.
            break;
          }
          catch
          {
            // Unlike the listener's retry, this await does not hold a thread while waiting.
            await Task.Delay(ERROR_TIMEOUT_MS);
          }
        }
      }
    }

    /// <summary>
    /// Subscribes to the board as soon as the instance is built, so messages can arrive before a
    /// subclass constructor has finished.
    /// </summary>
    protected AMessagingViewModel(string board, STATUS[] filters = null, int timeToLiveInHours = DEFAULT_TIME_TO_LIVE_IN_HOURS)
    {
      Board     = board;
      Filters   = filters ?? AllStatusFilters;

      // The listener takes the time-to-live as text; the default of 1 becomes "1".
      string TimeToLiveInHours = timeToLiveInHours.ToString();

      // For a user "ops" at 14:05:09 UTC on the 3rd of the month this gives "ops-03140509", so two
      // instances for one user differ unless they are created in the same second.
      UserName  = $"{Globals.CurrentUser.UserName}-{DateTime.UtcNow:ddHHmmss}";

      // In design mode no listener is opened and Token stays null.
      if (!IsInDesignMode)
      {
        Token = Azure.Client.ListenTripUpdate(board, UserName, TimeToLiveInHours,
                                      async tripUpdateMessages =>
                                      {
                                        // A null batch is ignored.
                                        if (tripUpdateMessages != null)
                                        {
                                          foreach (TripUpdateMessage UpdateMessage in tripUpdateMessages)
                                          {
                                            // A message whose status is not in Filters is skipped,
                                            // whatever its action.
                                            if (!Filters.Contains(UpdateMessage.Status)) continue;

                                            switch (UpdateMessage.Action)
                                            {
                                              // UPDATE_STATUS messages carry enough to act on directly.
                                              // DELETED removes the trip, and any other
                                              // status only updates it. All handlers run on the UI
                                              // thread.
                                              case TripUpdateMessage.ACTION.UPDATE_STATUS:
                                                // Dispatcher.Invoke waits until the handlers have
                                                // run, so the messages in a batch are applied in
                                                // order.
                                                Dispatcher.Invoke(() =>
                                                                  {
                                                                    foreach (string TripId in UpdateMessage.TripIdList)
                                                                    {
                                                                      switch (UpdateMessage.Status)
                                                                      {
                                                                        case STATUS.DELETED:
                                                                          OnRemoveTrip(TripId);
                                                                          break;

                                                                        default:
                                                                          OnUpdateStatus(TripId, UpdateMessage.Status, UpdateMessage.Status1, UpdateMessage.Status2, UpdateMessage.ReceivedByDevice, UpdateMessage.ReadByDriver);
                                                                          break;
                                                                      }
                                                                    }
                                                                  });
                                                break;

                                              case TripUpdateMessage.ACTION.UPDATE_TRIP:
                                                // UPDATE_TRIP needs a server round trip, so it retries
                                                // every 10 s until it succeeds. Later messages in
                                                // the batch wait meanwhile.
                                                while (true)
                                                {
                                                  try
                                                  {
                                                    switch (UpdateMessage.Status)
                                                    {
                                                      case STATUS.DELETED:
                                                        // A DELETED message removes every listed id without
                                                        // asking the server.
                                                        Dispatcher.Invoke(() => { foreach (string TripId in UpdateMessage.TripIdList) OnRemoveTrip(TripId); });
                                                        break;

                                                      default:
                                                        // Fetches the full trips for the listed ids; a null
                                                        // result skips the message without retrying.
                                                        TripList Trips = await Azure.Client.RequestGetTrips(new TripIdList(UpdateMessage.TripIdList));
                                                        if (Trips != null)
                                                        {
                                                          Dispatcher.Invoke(() =>
                                                                            {
                                                                              foreach (Trip Trip in Trips)
                                                                              {
                                                                                // Each fetched trip is handled by its own Status1
                                                                                // value, not by the message status.
                                                                                switch (Trip.Status1)
                                                                                {
                                                                                  case STATUS.DELETED:
                                                                                    OnRemoveTrip(Trip.TripId);
                                                                                    break;

                                                                                  default:
                                                                                    OnUpdateTrip(Trip);
                                                                                    break;
                                                                                }
                                                                              }
                                                                            });
                                                        }
                                                        break;
                                                    }
                                                    break;
                                                  }
                                                  catch (Exception E)
                                                  {
                                                    // Errors here are written to the console, not to the
                                                    // application log.
                                                    Console.WriteLine(E);
                                                    Thread.Sleep(ERROR_TIMEOUT_MS);
                                                  }
                                                }
                                                break;
                                            }
                                          }
                                        }
                                      });
      }
    }

    /// <summary>
    /// Runs the shared cleanup, then stops the finalizer from running it again.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}

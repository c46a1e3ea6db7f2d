/*
 * Wraps HttpClient as a JSON-over-HTTP client for a server whose actions are all reached by
 * POSTing to one fixed path prefix plus an action name, with the auth token in the query string.
 * Nearly every public Request method builds a request object, often a string-keyed Dictionary, and
 * hands it to the generic Post. Post serializes the object, tries at most twice, and deserializes
 * the reply, or returns the type's default on failure. Trip updates take two extra routes.
 * ListenTripUpdate runs a long-poll loop per connectionType/userName/timeToLiveHours slot through
 * Listener and Listen, and acknowledges each batch. SendTripUpdate queues outgoing batches that a
 * background task drains in order, using clients built from static endpoint and token values that
 * only ListenTripUpdate sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Protocol.Data;
using Protocol.Data.Customers.Priority;
using System.Net;
using _Customers = Protocol.Data._Customers;

namespace Ids
{
	/// <summary>
	/// Derives from HttpClient, so each instance carries its own BaseAddress, Timeout and JSON
	/// Accept header. The Request methods, the long polls and the send queue all go out through the
	/// inherited PostAsync.
	/// </summary>
	public class IdsClient : HttpClient
	{
		/// <summary>
		/// Optional hook that OnGetAuthToken applies to each token before it goes into the query
		/// string; while it is null, tokens pass through unchanged. Being static, one setting
		/// affects every instance at once.
		/// </summary>
		protected static Func<string, string> GetAuthTokenCallback = null;

		/// <summary>
		/// One item of a long-poll reply. Id is what gets acknowledged and checked against
		/// PreviousResp to drop repeats, and Data is what reaches the caller's callback.
		/// </summary>
		public class TripUpdatePacket
		{
			public long Id { get; set; }
			public TripUpdateMessage Data { get; set; }
		}

		/// <summary>
		/// Body of one SendTripUpdate post: A carries the slot keys t, q and th, and D the batch of
		/// messages. Each entry queued in TripUpdateSendList is one such container.
		/// </summary>
		public class SendTripUpdateTripUpdateMessageContainer
		{
			public Dictionary<string, string> A { get; set; } = new Dictionary<string, string>();
			public List<TripUpdateMessage> D { get; set; } = new List<TripUpdateMessage>();
		}

		/// <summary>
		/// When true, the generic Post rethrows its final failure instead of logging it and
		/// returning default. Being static, it changes every instance and every Request method at
		/// once. The send-queue drain treats both outcomes as a failed send, so its retry behaviour
		/// is the same either way.
		/// </summary>
		public static bool RethrowCommunicationsException = false;

		/// <summary>
		/// Guards only _AuthorisationToken, so reads and writes of the token from different
		/// threads, such as a listen round and the drain task, each see a whole value.
		/// </summary>
		object ALock = new object();
		string _AuthorisationToken = "";
		
		public string AuthorisationToken
		{
			get { lock( ALock ) return _AuthorisationToken; }
			set { lock( ALock ) _AuthorisationToken = value; }
		}

		/// <summary>
		/// Written by each ListenTripUpdate call and read by TripUpdateClient. Being static, the
		/// most recent call's endPoint and authToken apply to all instances, including the drain
		/// task started by SendTripUpdate.
		/// </summary>
		private static string TripUpdateClientEndPoint;
		private static string TripUpdateClientAuthToken;

		/// <summary>
		/// Maps connectionType, then userName, then timeToLiveHours to the CancellationTokenSource
		/// of that slot's running listen loop, or to null when none is running. The stores made by
		/// ListenRound and the final read in ListenTripUpdate take the lock on this dictionary.
		/// </summary>
		private Dictionary<string, Dictionary<string, Dictionary<string, CancellationTokenSource>>> TripUpdateCancellationTokens = new Dictionary<string, Dictionary<string, Dictionary<string, CancellationTokenSource>>>();
		/// <summary>
		/// Ids of the last batch the server acknowledged. A new reply skips packets whose Id is in
		/// here, so a batch delivered again after its acknowledgement is not passed to the caller
		/// twice. Each successful acknowledgement replaces the list rather than merging into it,
		/// and all listen loops of this instance share it.
		/// </summary>
		private List<long> PreviousResp = new List<long>();

		/// <summary>
		/// FIFO queue of batches waiting to be sent. The head stays in the list while it is being
		/// sent and is removed only once the server replies true. The lock on this list also guards
		/// SendTripUpdateRunning and TripUpdateTask.
		/// </summary>
		readonly List<SendTripUpdateTripUpdateMessageContainer> TripUpdateSendList = new List<SendTripUpdateTripUpdateMessageContainer>();
		/// <summary>
		/// This is true while a drain task started by SendTripUpdate is running, and false
		/// otherwise. It is read and written under the lock of TripUpdateSendList.
		/// </summary>
		private bool SendTripUpdateRunning = false;
		/// <summary>
		/// Holds the latest drain task. It is assigned when a task starts and set back to null only
		/// in the drain's failure path.
		/// </summary>
		private Task TripUpdateTask;

		/// <summary>
		/// endPoint must be an absolute URI, or new Uri throws. The relative action paths that Post
		/// and Listener build are resolved against it.
		/// </summary>
		public IdsClient( string endPoint, int timeout = 300 )
		{
			// The |= keeps any protocols already enabled and adds TLS 1.1 and 1.2.
			// ServicePointManager is process-wide, so this setting is not limited to this
			// instance.
			System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

			// TimeSpan(0, 0, timeout) reads timeout as seconds: the default 300 gives 5 minutes.
			// The single-request Post also uses this value for its own cancellation source.
			Timeout = new TimeSpan( 0, 0, timeout );

			BaseAddress = new Uri( endPoint );

			// Replaces any existing Accept entries with one application/json value for every
			// request from this instance.
			var headers = DefaultRequestHeaders.Accept;
			headers.Clear();
			headers.Add( new MediaTypeWithQualityHeaderValue( "application/json" ) );
		}

		/// <summary>
		/// Writes the exception's message, and that of its direct inner exception if there is one,
		/// to the console, then returns the exception unchanged. Deeper inner exceptions are not
		/// printed.
		/// </summary>
		static Exception ShowException( Exception e )
		{
			Console.WriteLine( e.Message );

			if( e.InnerException != null )
				Console.WriteLine( e.InnerException.Message );

			return e;
		}

		/// <summary>
		/// Chains to the main constructor with the default 300-second timeout, then stores the
		/// token that the two-argument Post overload sends.
		/// </summary>
		public IdsClient( string endPoint, string authorisationToken ) : this( endPoint )
		{
			AuthorisationToken = authorisationToken;
		}

		/// <summary>
		/// Lowest layer of the request path: posts json as a StringContent to path, relative to
		/// BaseAddress, and returns the body as text. StringContent built without a media type goes
		/// out as text/plain. A non-success status throws HttpRequestException from
		/// EnsureSuccessStatusCode, which the generic Post catches.
		/// </summary>
		async Task<string> Post( string path, string json )
		{
			// This source adds a cancellation equal to Timeout on top of the client's own timeout,
			// so either limit ends a stuck request.
			var CToken = new CancellationTokenSource( Timeout );
			var Resp = await PostAsync( path, new StringContent( json ), CToken.Token ).ConfigureAwait( false );
			Resp.EnsureSuccessStatusCode();
			return await Resp.Content.ReadAsStringAsync().ConfigureAwait( false );
		}

		/// <summary>
		/// Returns the callback's result for authToken, or authToken itself when no callback is set
		/// or the callback returns null. It is virtual, so a subclass can change the token for all
		/// posts and long polls of that instance.
		/// </summary>
		protected virtual string OnGetAuthToken( string authToken )
		{
			return GetAuthTokenCallback?.Invoke( authToken ) ?? authToken;
		}

		/// <summary>
		/// Core of every Request method. It serializes the request with Json.NET, appends the
		/// transformed token as the Auth query value, posts to the action, and deserializes the
		/// reply as TResponse. If the last attempt fails and rethrowing is off, it returns
		/// default(TResponse): null for reference types, false for bool and 0 for long. A failed
		/// call and a real false or 0 reply therefore look the same to the caller.
		/// </summary>
		async Task<TResponse> Post<TRequest, TResponse>( TRequest requestObject, string authorisationToken, string action )
		{
			// Retries counts the retries still allowed. The first failure sees 1 and continues;
			// the second sees 0 and falls through. That gives at most two attempts per call.
			int Retries = 1;

			while( true )
			{
				try
				{
					// Serialization sits inside the try, so a request object that cannot be
					// serialized is also retried once and then handled as a communications
					// failure.
					string Json = JsonConvert.SerializeObject( requestObject );

					// Uri.EscapeDataString makes the token fit for a query value. A null token
					// from OnGetAuthToken makes it throw, and that lands in the catch like any
					// other failure.
					var Auth = "?Auth=" + Uri.EscapeDataString( OnGetAuthToken( authorisationToken ) );

					// Example: action Ping with token abc gives the relative URL
					// Actions/xyzzy.ajax/Ping?Auth=abc, which is resolved against BaseAddress.
					string RespStr = await Post( "Actions/xyzzy.ajax/" + action + Auth, Json ).ConfigureAwait( false );

					// A reply that does not parse as TResponse throws here and is retried like a
					// failed request. The server may then receive the same action twice even
					// though the first attempt reached it.
					return JsonConvert.DeserializeObject<TResponse>( RespStr );
				}
				catch( Exception E )
				{
					if( Retries-- > 0 )
					{
						// Thread.Sleep blocks the current thread for the 10 ms pause rather than
						// yielding it to other work.
						System.Threading.Thread.Sleep( 10 );
						continue;
					}

					// Only the final failure is logged. A first failure followed by a successful
					// retry leaves no trace on the console.
					ShowException( E );

					// The bare throw keeps the original stack trace of the final failure.
					if( RethrowCommunicationsException )
						throw;

					break;
				}
			}

			// Reached only through the break after the final failure, when rethrowing is off.
			return default( TResponse );
		}

		/// <summary>
		/// Overload used by the Request methods. It reads AuthorisationToken under its lock at call
		/// time, so a changed token applies to calls made after the change.
		/// </summary>
		async Task<TResponse> Post<TRequest, TResponse>( TRequest requestObject, string action )
		{
			return await Post<TRequest, TResponse>( requestObject, AuthorisationToken, action );
		}

		(CancellationTokenSource, ConfiguredTaskAwaitable<HttpResponseMessage>) Listen( string path, string json, CancellationTokenSource source )
		{
			// The long poll is cancelled through the listen loop's source, or after 285 seconds. That
			// is before the default 300 second client Timeout, so the poll's own cancellation
			// normally ends an idle poll.
			var CToken = CancellationTokenSource.CreateLinkedTokenSource( source.Token );
			// The linked source also ends if the caller's source is cancelled, so one Cancel on
			// the loop's source aborts a poll in flight.
			CToken.CancelAfter( new TimeSpan( 0, 0, 285 ) );
			// The request is already sent and running when this line finishes.
			// ConfigureAwait(false) only wraps the returned task for awaiting later.
			var Resp = PostAsync( path, new StringContent( json ), CToken.Token ).ConfigureAwait( false );
			// Returns the caller's source, not the linked one, so cancelling the returned value
			// stops the whole loop rather than only this poll.
			return (source, Resp);
		}

		/// <summary>
		/// This issues one long-poll request on the given client. It calls response with the parsed
		/// reply on success, or onError about 1 second after any failure, a cancelled request
		/// included. It returns the given source, which cancels the request, straight away.
		/// </summary>
		CancellationTokenSource Listener<TRequest, TResponse>( IdsClient client, CancellationTokenSource source, TRequest requestObject, string action, Action<TResponse> response, Action onError )
		{
			// Json and the Auth value are built from this instance's AuthorisationToken, not from
			// client's token. The long poll therefore sends this instance's token even though it
			// goes out through client's connection and base address.
			string Json = JsonConvert.SerializeObject( requestObject );

			var Auth = "?Auth=" + Uri.EscapeDataString( OnGetAuthToken( AuthorisationToken ) );
			(CancellationTokenSource CToken, ConfiguredTaskAwaitable<HttpResponseMessage> Resp) Tup;

			try
			{
				// Listen starts the POST at once. Only exceptions thrown before PostAsync hands
				// back its task reach this catch; later failures surface inside AwaitReply.
				Tup = client.Listen( "Actions/xyzzy.ajax/" + action + Auth, Json, source );
			}
			catch
			{
				// If starting the request throws synchronously, onError runs on this thread, and
				// the given source is returned.
				onError?.Invoke();
				return source;
			}

			// A reply with a success status whose body parses goes to response. A failed status, a
			// failed or cancelled request, or a parse error goes to the delayed onError. An
			// exception thrown by response itself also lands in the catch below and triggers
			// onError.
			async Task AwaitReply()
			{
				try
				{
					// GetResult blocks the pool thread that Task.Run gave to AwaitReply until the long poll
					// finishes, fails or is cancelled.
					var Response = Tup.Resp.GetAwaiter().GetResult();

					// A non-success status is reported without reading the body, and without
					// throwing.
					if( !Response.IsSuccessStatusCode )
						ReportErrorAfterPause();
					else
					{
						Response.EnsureSuccessStatusCode();

						var RespStr = await Response.Content.ReadAsStringAsync().ConfigureAwait( false );

						// A body that does not fit TResponse throws before response runs and goes
						// to onError. A JSON null body reaches response as null, which the
						// ListenTripUpdate handler allows for.
						response?.Invoke( JsonConvert.DeserializeObject<TResponse>( RespStr ) );
					}
				}
				catch
				{
					// Cancelling the poll, through the loop's source or its 285-second limit,
					// throws from GetResult and ends up here. An idle poll that times out is
					// therefore followed by a new one through onError.
					ReportErrorAfterPause();
				}

				// The 1 second delay before onError keeps a failing server from being hit in a
				// tight reconnect loop. The delay runs on another pool thread so AwaitReply can finish
				// first.
				void ReportErrorAfterPause()
				{
					Task.Run( () => 
					{
						Thread.Sleep( 1000 );
						// onError runs on the delay's pool thread, so in ListenTripUpdate the next
						// round starts on that thread.
						onError?.Invoke();
					} );
				}
			}

			// AwaitReply runs in the background, so the method returns the cancellation source before any
			// reply arrives.
			Task.Run( AwaitReply );

			// Tup.CToken is the source that was passed in, so the caller gets back the same object
			// it gave.
			return Tup.CToken;
		}

		/// <summary>
		/// Builds a new client on every read from the static endpoint and token last stored by
		/// ListenTripUpdate. Each caller owns the client it gets and disposes it. Reading this
		/// before any ListenTripUpdate call passes a null endpoint to new Uri, which throws.
		/// </summary>
		private static IdsClient TripUpdateClient
		{
			get
			{
				return new IdsClient( TripUpdateClientEndPoint, TripUpdateClientAuthToken );
			}
		}

		/// <summary>
		/// This keeps one long-poll loop per connectionType/userName/timeToLiveHours slot. Each reply
		/// passes only the messages not seen in the previous acknowledged batch to response,
		/// acknowledges every id, then listens again. A failure also listens again, until the loop's
		/// source is cancelled.
		/// </summary>
		public CancellationTokenSource ListenTripUpdate( string endPoint, string authToken, string connectionType, string userName, string timeToLiveHours, Action<List<TripUpdateMessage>> response )
		{
			// Stored before anything else, so the first ListenRound below and any later
			// SendTripUpdate drain build their clients from these values.
			TripUpdateClientEndPoint = endPoint;
			TripUpdateClientAuthToken = authToken;

			// The same Args object is serialized again in every round of this loop, so all polls
			// of the loop send the same t, q and th.
			var Args = new Dictionary<string, string>();
			Args.Add( "t", connectionType );
			Args.Add( "q", userName );
			Args.Add( "th", timeToLiveHours );

			// These three steps create the nested connectionType, userName and timeToLiveHours entries
			// on first use. A new timeToLiveHours slot starts as null until the first listener stores
			// its source.
			if( !TripUpdateCancellationTokens.TryGetValue( connectionType, out var UserNameTokens ) )
				TripUpdateCancellationTokens.Add( connectionType, UserNameTokens = new Dictionary<string, Dictionary<string, CancellationTokenSource>>() );

			if( !UserNameTokens.TryGetValue( userName, out var TimeToLiveTokens ) )
				UserNameTokens.Add( userName, TimeToLiveTokens = new Dictionary<string, CancellationTokenSource>() );

			if( !TimeToLiveTokens.TryGetValue( timeToLiveHours, out var PreviousSource ) )
				TimeToLiveTokens.Add( timeToLiveHours, null );

			// Client starts null, so the first round's Dispose does nothing. After that, each
			// round disposes the client of the round before, whose poll has already finished or
			// failed.
			IdsClient Client = null;
			// One source serves the whole loop: it cancels the running long poll, and the round
			// after a cancel ends the loop.
			var Source = new CancellationTokenSource();

			// One round disposes the old client, stops if the loop was cancelled, builds a fresh
			// client, starts one long poll and stores its source in the slot. Both the reply
			// handler and onError call ListenRound again. The loop keeps going this way on
			// whichever thread finished the previous round.
			void ListenRound()
			{
				try
				{
					Client?.Dispose();
					// This check comes after the old client is disposed, so a cancelled loop still
					// releases its last client before the catch below clears the slot.
					Source.Token.ThrowIfCancellationRequested();
					// A fresh client per round picks up any new static endpoint or token set by a
					// later ListenTripUpdate call.
					Client = TripUpdateClient;

					// Listener returns before any reply arrives, so the lock covers only starting
					// the poll and storing Source in the slot.
					lock( TripUpdateCancellationTokens )
						TripUpdateCancellationTokens[connectionType][userName][timeToLiveHours] = Listener<Dictionary<string, string>, List<TripUpdatePacket>>( Client, Source, Args, "ListenTripUpdateTripUpdateMessage", async packets =>
						{
							// A null or empty reply skips all processing and goes straight to the
							// next round.
							if( packets?.Count > 0 )
							{
								var PacketData = new List<TripUpdateMessage>();
								var PacketIds = new List<long>();

								// Every Id goes into the acknowledgement, but only packets whose
								// Id is missing from the last acknowledged batch are passed on.
								// Example: if the last acknowledged batch was 5 and 6 and this
								// reply holds 6 and 7, PacketIds is 6 and 7 and PacketData holds
								// only the message of 7.
								lock( PreviousResp )
									foreach( var i in packets )
									{
										var Id = i.Id;
										PacketIds.Add( Id );
										if( !PreviousResp.Contains( Id ) )
											PacketData.Add( i.Data );
									}

								// Exceptions from the caller's response are swallowed, so a
								// failing handler stops neither the acknowledgement nor the loop.
								// When every packet was a repeat, response is not called at all.
								try
								{
									if( PacketData.Count > 0 )
										response( PacketData );
								}
								catch
								{
								}

								try
								{
									// The acknowledgement goes through this instance with the
									// authToken argument, not through Client. Any non-null reply
									// counts as accepted. On a failed post PreviousResp keeps the
									// older batch: if 6 and 7 come again, 7 is passed on a second
									// time.
									if( await Post<List<long>, string>( PacketIds, authToken, "ListenTripUpdateTripUpdateMessageAck" ).ConfigureAwait( false ) != null )
									{
										// Replacing the list rather than adding to it limits the
										// repeat filter to the one batch acknowledged before.
										lock( PreviousResp )
											PreviousResp = PacketIds;
									}
								}
								catch
								{
								}
							}

							// The next round starts only after the acknowledgement attempt
							// finishes, whether it succeeded or not.
							ListenRound();
						} , ListenRound );
				}
				catch( OperationCanceledException )
				{
					// Clearing the slot to null here lets a later ListenTripUpdate for the same
					// connectionType/userName/timeToLiveHours start a loop again. A slot that a
					// newer loop already holds is left to it.
					lock( TripUpdateCancellationTokens )
						if( TripUpdateCancellationTokens[connectionType][userName][timeToLiveHours] == Source )
							TripUpdateCancellationTokens[connectionType][userName][timeToLiveHours] = null;
				}
				catch
				{
					// A round that could not start, such as one whose client cannot be built, is
					// tried again after the same 1 second pause as a failed poll.
					Task.Delay( 1000 ).ContinueWith( _ => ListenRound() );
				}
			}

			// PreviousSource is the source stored before this call: null on first use. A loop is only
			// started if there was none or the old one was cancelled.
			if( PreviousSource == null || PreviousSource.IsCancellationRequested )
				ListenRound();

			// The returned value is the source of the slot's loop: the one ListenRound has just
			// registered, or that of the loop already running.
			lock( TripUpdateCancellationTokens )
				return TripUpdateCancellationTokens[connectionType][userName][timeToLiveHours];
		}

		/// <summary>
		/// This queues one batch of messages tagged with connectionType, userName and
		/// timeToLiveHours, then makes sure one background task is sending the queue head-first. It
		/// returns before anything is sent.
		/// </summary>
		public void SendTripUpdate( string connectionType, string userName, string timeToLiveHours, List<TripUpdateMessage> sendList )
		{
			// sendList is stored by reference, not copied, so changes the caller makes to that
			// list before the drain sends it show up in what is sent.
			var cont = new SendTripUpdateTripUpdateMessageContainer();

			cont.A.Add( "t", connectionType );
			cont.A.Add( "q", userName );
			cont.A.Add( "th", timeToLiveHours );

			cont.D = sendList;

			// The entry is queued first, and the flag is checked afterwards under a second lock. A
			// running drain only stops after seeing the queue empty under this same lock, so it
			// cannot miss an entry added here.
			lock( TripUpdateSendList )
				TripUpdateSendList.Add( cont );

			lock( TripUpdateSendList )
			{
				// A drain is already running and will reach this entry in its turn, so no second
				// task is started.
				if( SendTripUpdateRunning )
					return;

				// Setting the flag inside the lock means that, of several callers arriving
				// together, only one starts a task.
				SendTripUpdateRunning = true;
			}

			// The task is started and not awaited, so its exceptions never reach the caller of
			// SendTripUpdate, which has already returned.
			TripUpdateTask = Task.Run( () =>
			{
				try
				{
					SendTripUpdateTripUpdateMessageContainer Current = null;

					// The head of the queue is only read here, not removed. It stays queued until
					// the server accepts it, so a failed send keeps its place and the order is
					// preserved.
					// A task that finds the queue already drained by the one before it clears the
					// flag at once, so the next SendTripUpdate starts a task again.
					lock( TripUpdateSendList )
						if( TripUpdateSendList.Count > 0 )
							Current = TripUpdateSendList[0];
						else
							SendTripUpdateRunning = false;

					// One client serves the whole drain and is disposed when the loop ends. c
					// supplies the connection and base address, while the Auth value passed below
					// comes from this instance's token.
					using( var c = TripUpdateClient )
						while( Current != null )
							try
							{
								// .Result blocks this pool thread until the post completes. A
								// reply of false, or the default false after a failed post, throws
								// the retry exception. With RethrowCommunicationsException set, a
								// failure instead arrives as an AggregateException from .Result.
								// Both land in the inner catch, so the same head is sent again.
								if( ( c.Post<SendTripUpdateTripUpdateMessageContainer, bool>( Current, OnGetAuthToken( AuthorisationToken ), "SendTripUpdateTripUpdateMessage" ).Result ) )
									lock( TripUpdateSendList )
									{
										// The sent head is removed and the next one read under the
										// same lock. When none is left, the flag drops to false in
										// that same step, so a SendTripUpdate that queues right
										// after this starts a new task.
										TripUpdateSendList.RemoveAt( 0 );
										Current = TripUpdateSendList.Count > 0 ? TripUpdateSendList[0] : null;
										SendTripUpdateRunning = Current != null;
									}
								else
									throw new Exception( "SendTripUpdateTripUpdateMessage Retry" );
							}
							catch( Exception e )
							{
								// The error is logged, the loop waits 1 second, then sends the
								// same head again, with no retry limit. A batch the server keeps
								// refusing holds every later batch behind it, which keeps them in
								// order.
								Console.WriteLine( e );
								System.Threading.Thread.Sleep( 1000 );
							}
				}
				catch
				{
					// The loop clears the flag itself when it sees the queue empty. This clears it
					// when the task throws, so the next SendTripUpdate can start a fresh drain task.
					// Without it the queue would never be drained again.
					lock( TripUpdateSendList )
					{
						TripUpdateTask = null;
						SendTripUpdateRunning = false;
					}

					throw;
				}
			} );
		}

		/// <summary>
		/// Cancels the loop whose stored source is token, or every stored loop of this instance
		/// when token is null. Matching is by reference, so only a source returned by
		/// ListenTripUpdate matches. Slots holding null are skipped. A cancelled loop aborts its
		/// poll, and its next round ends the loop and clears the slot.
		/// </summary>
		public void CancelTripUpdateListen( CancellationTokenSource token )
		{
			if( TripUpdateCancellationTokens != null )
				foreach( var i in TripUpdateCancellationTokens )
					foreach( var j in i.Value )
						foreach( var k in j.Value )
						{
							var t = k.Value;

							if( ( t != null ) && ( token == null || token == t ) )
								t.Cancel();
						}
		}

		/// <summary>
		/// Passes null, so every listen loop stored in this instance is cancelled.
		/// </summary>
		public void CancelTripUpdateListen()
		{
			CancelTripUpdateListen( null );
		}

		/// <summary>
		/// Takes no input, so an empty string is serialized as the request object. The bool is the
		/// deserialized reply, and false also stands for a failed call.
		/// </summary>
		public async Task<bool> RequestProcessEmails()
		{
				return await Post<string, bool>( "", "ProcessEmails" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestProcessLimbo()
		{
				return await Post<string, bool>( "", "ProcessLimbo" ).ConfigureAwait( false );
		}

		/// <summary>
		/// The reply string is returned as it is and AuthorisationToken is left unchanged, so later
		/// calls still send the current token.
		/// </summary>
		public async Task<string> RequestReLogin()
		{
				return await Post<string, string>( "", "ReLogin" ).ConfigureAwait( false );
		}

		/// <summary>
		/// Methods returning a plain Task ask for a string reply and discard it. With
		/// RethrowCommunicationsException off, a failed call still completes normally, and the
		/// console log is the only sign of the failure.
		/// </summary>
		public async Task RequestAddCompaniesToRoute( RouteCompanyList requestObject )
		{
				await Post<RouteCompanyList, string>( requestObject, "AddCompaniesToRoute" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestAddCompanyAddressGroupEntry( CompanyAddressGroupEntry requestObject )
		{
				return await Post<CompanyAddressGroupEntry, bool>( requestObject, "AddCompanyAddressGroupEntry" ).ConfigureAwait( false );
		}

		/// <summary>
		/// Returns the deserialized long, which is 0 after a failed call.
		/// </summary>
		public async Task<long> RequestAddCustomerCompany( AddCustomerCompany requestObject )
		{
				return await Post<AddCustomerCompany, long>( requestObject, "AddCustomerCompany" ).ConfigureAwait( false );
		}

		public async Task<long> RequestAddInvoice( Invoice requestObject )
		{
				return await Post<Invoice, long>( requestObject, "AddInvoice" ).ConfigureAwait( false );
		}

		/// <summary>
		/// Argument-style actions send a string Dictionary, which Json.NET writes as one JSON
		/// object keyed programName, customerCode and routeName. A null argument becomes a JSON
		/// null value.
		/// </summary>
		public async Task RequestAddRoute( string programName, string customerCode, string routeName )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "programName", programName );
			Args.Add( "customerCode", customerCode );
			Args.Add( "routeName", routeName );
				await Post<Dictionary<string, string>, string>( Args, "AddRoute" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestAddUpdateCarrierChargeTokens( ChargeTokens requestObject )
		{
				return await Post<ChargeTokens, bool>( requestObject, "AddUpdateCarrierChargeTokens" ).ConfigureAwait( false );
		}

		public async Task RequestAddUpdateCharges( Charges requestObject )
		{
				await Post<Charges, string>( requestObject, "AddUpdateCharges" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestAddUpdateCompanyAddressGroup( CompanyAddressGroup requestObject )
		{
				return await Post<CompanyAddressGroup, bool>( requestObject, "AddUpdateCompanyAddressGroup" ).ConfigureAwait( false );
		}

		public async Task<string> RequestAddUpdateCustomer( AddUpdateCustomer requestObject )
		{
				return await Post<AddUpdateCustomer, string>( requestObject, "AddUpdateCustomer" ).ConfigureAwait( false );
		}

		public async Task RequestAddUpdateInventory( InventoryList requestObject )
		{
				await Post<InventoryList, string>( requestObject, "AddUpdateInventory" ).ConfigureAwait( false );
		}

		public async Task RequestAddUpdateInventoryItem( Inventory requestObject )
		{
				await Post<Inventory, string>( requestObject, "AddUpdateInventoryItem" ).ConfigureAwait( false );
		}

		public async Task RequestAddUpdatePackageOverride( OverridePackage requestObject )
		{
				await Post<OverridePackage, string>( requestObject, "AddUpdatePackageOverride" ).ConfigureAwait( false );
		}

		public async Task RequestAddUpdatePackageRedirect( RedirectPackage requestObject )
		{
				await Post<RedirectPackage, string>( requestObject, "AddUpdatePackageRedirect" ).ConfigureAwait( false );
		}

		public async Task RequestAddUpdatePackageType( PackageType requestObject )
		{
				await Post<PackageType, string>( requestObject, "AddUpdatePackageType" ).ConfigureAwait( false );
		}

		public async Task RequestAddUpdatePostalZones( PostcodesToZones requestObject )
		{
				await Post<PostcodesToZones, string>( requestObject, "AddUpdatePostalZones" ).ConfigureAwait( false );
		}

		public async Task<string> RequestAddUpdatePrimaryCompany( AddUpdatePrimaryCompany requestObject )
		{
				return await Post<AddUpdatePrimaryCompany, string>( requestObject, "AddUpdatePrimaryCompany" ).ConfigureAwait( false );
		}

		public async Task RequestAddUpdateRateMatrixItems( RateMatrixItems requestObject )
		{
				await Post<RateMatrixItems, string>( requestObject, "AddUpdateRateMatrixItems" ).ConfigureAwait( false );
		}

		public async Task RequestAddUpdateRenameRouteBasic( AddUpdateRenameRouteBasic requestObject )
		{
				await Post<AddUpdateRenameRouteBasic, string>( requestObject, "AddUpdateRenameRouteBasic" ).ConfigureAwait( false );
		}

		public async Task RequestAddUpdateRole( Role requestObject )
		{
				await Post<Role, string>( requestObject, "AddUpdateRole" ).ConfigureAwait( false );
		}

		public async Task RequestAddUpdateRoute( Route requestObject )
		{
				await Post<Route, string>( requestObject, "AddUpdateRoute" ).ConfigureAwait( false );
		}

		public async Task<long> RequestAddUpdateSchedule( Schedule requestObject )
		{
				return await Post<Schedule, long>( requestObject, "AddUpdateSchedule" ).ConfigureAwait( false );
		}

		public async Task RequestAddUpdateServiceLevel( ServiceLevel requestObject )
		{
				await Post<ServiceLevel, string>( requestObject, "AddUpdateServiceLevel" ).ConfigureAwait( false );
		}

		/// <summary>
		/// All four strings travel in the JSON body; only the token goes in the query string.
		/// </summary>
		public async Task RequestAddUpdateStaffNote( string programName, string staffId, string noteName, string note )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "programName", programName );
			Args.Add( "staffId", staffId );
			Args.Add( "noteName", noteName );
			Args.Add( "note", note );
				await Post<Dictionary<string, string>, string>( Args, "AddUpdateStaffNote" ).ConfigureAwait( false );
		}

		public async Task RequestAddUpdateTrip( TripUpdate requestObject )
		{
				await Post<TripUpdate, string>( requestObject, "AddUpdateTrip" ).ConfigureAwait( false );
		}

		/// <summary>
		/// Sends the same TripUpdate type as RequestAddUpdateTrip but to a different action, and
		/// returns the bool reply instead of discarding it.
		/// </summary>
		public async Task<bool> RequestAddUpdateTripAutoCreate( TripUpdate requestObject )
		{
				return await Post<TripUpdate, bool>( requestObject, "AddUpdateTripAutoCreate" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestAddUpdateTripAutoCreateDontUpdateAddresses( TripUpdate requestObject )
		{
				return await Post<TripUpdate, bool>( requestObject, "AddUpdateTripAutoCreateDontUpdateAddresses" ).ConfigureAwait( false );
		}

		public async Task RequestAddUpdateTrips( TripUpdateList requestObject )
		{
				await Post<TripUpdateList, string>( requestObject, "AddUpdateTrips" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestAddUpdateZones( Zones requestObject )
		{
				return await Post<Zones, bool>( requestObject, "AddUpdateZones" ).ConfigureAwait( false );
		}

		public async Task RequestAppCrashLog( CrashReport requestObject )
		{
				await Post<CrashReport, string>( requestObject, "AppCrashLog" ).ConfigureAwait( false );
		}

		/// <summary>
		/// The four AuditTrail methods differ only in the action name. Each sends program, text and
		/// comment as one JSON object.
		/// </summary>
		public async Task RequestAuditTrailDelete( string program, string text, string comment )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "program", program );
			Args.Add( "text", text );
			Args.Add( "comment", comment );
				await Post<Dictionary<string, string>, string>( Args, "AuditTrailDelete" ).ConfigureAwait( false );
		}

		public async Task RequestAuditTrailInform( string program, string text, string comment )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "program", program );
			Args.Add( "text", text );
			Args.Add( "comment", comment );
				await Post<Dictionary<string, string>, string>( Args, "AuditTrailInform" ).ConfigureAwait( false );
		}

		public async Task RequestAuditTrailModify( string program, string text, string comment )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "program", program );
			Args.Add( "text", text );
			Args.Add( "comment", comment );
				await Post<Dictionary<string, string>, string>( Args, "AuditTrailModify" ).ConfigureAwait( false );
		}

		public async Task RequestAuditTrailNew( string program, string text, string comment )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "program", program );
			Args.Add( "text", text );
			Args.Add( "comment", comment );
				await Post<Dictionary<string, string>, string>( Args, "AuditTrailNew" ).ConfigureAwait( false );
		}

		/// <summary>
		/// Reference-type replies such as this one come back null after a failed call or a JSON
		/// null reply, so callers check for null before use.
		/// </summary>
		public async Task<BackupList> RequestBackupList()
		{
				return await Post<string, BackupList>( "", "BackupList" ).ConfigureAwait( false );
		}

		public async Task<long> RequestBackupRestore( BackupRestore requestObject )
		{
				return await Post<BackupRestore, long>( requestObject, "BackupRestore" ).ConfigureAwait( false );
		}

		/// <summary>
		/// A string request object is serialized as a JSON string, so requestObject arrives quoted
		/// and escaped, not as raw text.
		/// </summary>
		public async Task<long> RequestBeginCustomerImport( string requestObject )
		{
				return await Post<string, long>( requestObject, "BeginCustomerImport" ).ConfigureAwait( false );
		}

		public async Task<long> RequestBeginRouteImport( string requestObject )
		{
				return await Post<string, long>( requestObject, "BeginRouteImport" ).ConfigureAwait( false );
		}

		public async Task<RateResult> RequestCalculateRate( Rate requestObject )
		{
				return await Post<Rate, RateResult>( requestObject, "CalculateRate" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestCheckCompanyByCompanyAndAddressLine1( CompanyByAccountSummary requestObject )
		{
				return await Post<CompanyByAccountSummary, bool>( requestObject, "CheckCompanyByCompanyAndAddressLine1" ).ConfigureAwait( false );
		}

		public async Task RequestCheckForImportsAndExports()
		{
				await Post<string, string>( "", "CheckForImportsAndExports" ).ConfigureAwait( false );
		}

		public async Task<AddressIdList> RequestCheckMissingAddressesBySecondaryId( AddressIdList requestObject )
		{
				return await Post<AddressIdList, AddressIdList>( requestObject, "CheckMissingAddressesBySecondaryId" ).ConfigureAwait( false );
		}

		public async Task<CompanyByAccountAndCompanyNameList> RequestCheckMissingCompanies( CompanyByAccountAndCompanyNameList requestObject )
		{
				return await Post<CompanyByAccountAndCompanyNameList, CompanyByAccountAndCompanyNameList>( requestObject, "CheckMissingCompanies" ).ConfigureAwait( false );
		}

		public async Task RequestClaimTrip( string programName, string driverCode, string tripId )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "programName", programName );
			Args.Add( "driverCode", driverCode );
			Args.Add( "tripId", tripId );
				await Post<Dictionary<string, string>, string>( Args, "ClaimTrip" ).ConfigureAwait( false );
		}

		public async Task RequestClearPendingSearchTripMessages( string queue )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "queue", queue );
				await Post<Dictionary<string, string>, string>( Args, "ClearPendingSearchTripMessages" ).ConfigureAwait( false );
		}

		public async Task RequestClientCrashLog( CrashReport requestObject )
		{
				await Post<CrashReport, string>( requestObject, "ClientCrashLog" ).ConfigureAwait( false );
		}

		public async Task<ClientPreferences> RequestClientPreferences()
		{
				return await Post<string, ClientPreferences>( "", "ClientPreferences" ).ConfigureAwait( false );
		}

		/// <summary>
		/// The keys c, a and p are sent exactly as written. Renaming a parameter leaves the wire
		/// format alone, but changing a key string changes it.
		/// </summary>
		public async Task<long> RequestCreateCarrier( string c, string a, string p )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "c", c );
			Args.Add( "a", a );
			Args.Add( "p", p );
				return await Post<Dictionary<string, string>, long>( Args, "CreateCarrier" ).ConfigureAwait( false );
		}

		public async Task<CustomerLookupSummaryList> RequestCustomerLookup( CustomerLookup requestObject )
		{
				return await Post<CustomerLookup, CustomerLookupSummaryList>( requestObject, "CustomerLookup" ).ConfigureAwait( false );
		}

		public async Task<CustomerLookupSummary> RequestCustomerSummaryLookup( string customerAccountCode )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "customerAccountCode", customerAccountCode );
				return await Post<Dictionary<string, string>, CustomerLookupSummary>( Args, "CustomerSummaryLookup" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestDeleteBackups( BackupList requestObject )
		{
				return await Post<BackupList, bool>( requestObject, "DeleteBackups" ).ConfigureAwait( false );
		}

		/// <summary>
		/// An int request object is written as a bare JSON number rather than wrapped in an object.
		/// </summary>
		public async Task RequestDeleteCompanyAddressGroup( int requestObject )
		{
				await Post<int, string>( requestObject, "DeleteCompanyAddressGroup" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestDeleteCompanyAddressGroupEntry( CompanyAddressGroupEntry requestObject )
		{
				return await Post<CompanyAddressGroupEntry, bool>( requestObject, "DeleteCompanyAddressGroupEntry" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestDeleteCustomerCompany( DeleteCustomerCompany requestObject )
		{
				return await Post<DeleteCustomerCompany, bool>( requestObject, "DeleteCustomerCompany" ).ConfigureAwait( false );
		}

		public async Task RequestDeleteInventory( InventoryList requestObject )
		{
				await Post<InventoryList, string>( requestObject, "DeleteInventory" ).ConfigureAwait( false );
		}

		public async Task RequestDeleteInventoryItem( string requestObject )
		{
				await Post<string, string>( requestObject, "DeleteInventoryItem" ).ConfigureAwait( false );
		}

		public async Task RequestDeletePackageOverride( int requestObject )
		{
				await Post<int, string>( requestObject, "DeletePackageOverride" ).ConfigureAwait( false );
		}

		public async Task RequestDeletePackageRedirect( int requestObject )
		{
				await Post<int, string>( requestObject, "DeletePackageRedirect" ).ConfigureAwait( false );
		}

		public async Task RequestDeletePostalZones( string routeName, string postalCode )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "routeName", routeName );
			Args.Add( "postalCode", postalCode );
				await Post<Dictionary<string, string>, string>( Args, "DeletePostalZones" ).ConfigureAwait( false );
		}

		public async Task RequestDeleteRoles( DeleteRoles requestObject )
		{
				await Post<DeleteRoles, string>( requestObject, "DeleteRoles" ).ConfigureAwait( false );
		}

		public async Task RequestDeleteRoute( string programName, string customerCode, string routeName )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "programName", programName );
			Args.Add( "customerCode", customerCode );
			Args.Add( "routeName", routeName );
				await Post<Dictionary<string, string>, string>( Args, "DeleteRoute" ).ConfigureAwait( false );
		}

		public async Task RequestDeleteSchedule( long requestObject )
		{
				await Post<long, string>( requestObject, "DeleteSchedule" ).ConfigureAwait( false );
		}

		public async Task RequestDeleteStaffMember( string programName, string staffId )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "programName", programName );
			Args.Add( "staffId", staffId );
				await Post<Dictionary<string, string>, string>( Args, "DeleteStaffMember" ).ConfigureAwait( false );
		}

		public async Task RequestDeleteStaffNote( string programName, string staffId, string noteName )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "programName", programName );
			Args.Add( "staffId", staffId );
			Args.Add( "noteName", noteName );
				await Post<Dictionary<string, string>, string>( Args, "DeleteStaffNote" ).ConfigureAwait( false );
		}

		public async Task<long> RequestDeleteTestCarrier( string requestObject )
		{
				return await Post<string, long>( requestObject, "DeleteTestCarrier" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestDeleteZones( ZoneNameList requestObject )
		{
				return await Post<ZoneNameList, bool>( requestObject, "DeleteZones" ).ConfigureAwait( false );
		}

		public async Task<DevicePreferences> RequestDevicePreferences()
		{
				return await Post<string, DevicePreferences>( "", "DevicePreferences" ).ConfigureAwait( false );
		}

		public async Task<DistancesAndAddresses> RequestDirections( RouteOptimisationAddresses requestObject )
		{
				return await Post<RouteOptimisationAddresses, DistancesAndAddresses>( requestObject, "Directions" ).ConfigureAwait( false );
		}

		public async Task<Images> RequestDownloadImage( string baseFolder, string imageName )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "baseFolder", baseFolder );
			Args.Add( "imageName", imageName );
				return await Post<Dictionary<string, string>, Images>( Args, "DownloadImage" ).ConfigureAwait( false );
		}

		public async Task<Images> RequestDownloadImageByType( GetImages requestObject )
		{
				return await Post<GetImages, Images>( requestObject, "DownloadImageByType" ).ConfigureAwait( false );
		}

		public async Task RequestEnableRouteForCustomer( EnableRouteForeCustomer requestObject )
		{
				await Post<EnableRouteForeCustomer, string>( requestObject, "EnableRouteForCustomer" ).ConfigureAwait( false );
		}

		public async Task<FormulaResult> RequestEvaluateFormula( EvaluateFormula requestObject )
		{
				return await Post<EvaluateFormula, FormulaResult>( requestObject, "EvaluateFormula" ).ConfigureAwait( false );
		}

		public async Task<string> RequestExportCsv( ExportArgs requestObject )
		{
				return await Post<ExportArgs, string>( requestObject, "ExportCsv" ).ConfigureAwait( false );
		}

		/// <summary>
		/// Json.NET writes a DateTimeOffset in its default ISO 8601 form, offset included.
		/// </summary>
		public async Task<TripIdListAndProgram> RequestFinaliseManuallyVerifiedSatchels( DateTimeOffset requestObject )
		{
				return await Post<DateTimeOffset, TripIdListAndProgram>( requestObject, "FinaliseManuallyVerifiedSatchels" ).ConfigureAwait( false );
		}

		public async Task<long> RequestFixLanvariaXref()
		{
				return await Post<string, long>( "", "FixLanvariaXref" ).ConfigureAwait( false );
		}

		public async Task<string> RequestGenerateLoginCode( string firstName, string lastName, string addressLine1 )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "firstName", firstName );
			Args.Add( "lastName", lastName );
			Args.Add( "addressLine1", addressLine1 );
				return await Post<Dictionary<string, string>, string>( Args, "GenerateLoginCode" ).ConfigureAwait( false );
		}

		public async Task<StaffLookupSummaryList> RequestGetAdministrators()
		{
				return await Post<string, StaffLookupSummaryList>( "", "GetAdministrators" ).ConfigureAwait( false );
		}

		public async Task<Charges> RequestGetAllCharges()
		{
				return await Post<string, Charges>( "", "GetAllCharges" ).ConfigureAwait( false );
		}

		public async Task<RateMatrixItems> RequestGetAllRateMatrixItems()
		{
				return await Post<string, RateMatrixItems>( "", "GetAllRateMatrixItems" ).ConfigureAwait( false );
		}

		public async Task<ChargeTokens> RequestGetCarrierChargeTokens( GetChargeTokens requestObject )
		{
				return await Post<GetChargeTokens, ChargeTokens>( requestObject, "GetCarrierChargeTokens" ).ConfigureAwait( false );
		}

		public async Task<CompaniesWithinAddressGroups> RequestGetCompaniesWithinAddressGroup( int requestObject )
		{
				return await Post<int, CompaniesWithinAddressGroups>( requestObject, "GetCompaniesWithinAddressGroup" ).ConfigureAwait( false );
		}

		public async Task<CompaniesWithinAddressGroups> RequestGetCompaniesWithinAddressGroups( CompanyAddressGroupList requestObject )
		{
				return await Post<CompanyAddressGroupList, CompaniesWithinAddressGroups>( requestObject, "GetCompaniesWithinAddressGroups" ).ConfigureAwait( false );
		}

		public async Task<CompanyAddressGroups> RequestGetCompanyAddressGroups()
		{
				return await Post<string, CompanyAddressGroups>( "", "GetCompanyAddressGroups" ).ConfigureAwait( false );
		}

		public async Task<StaffShifts> RequestGetCompanyShifts( string companyName )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "companyName", companyName );
				return await Post<Dictionary<string, string>, StaffShifts>( Args, "GetCompanyShifts" ).ConfigureAwait( false );
		}

		public async Task<RouteCompanySummaryList> RequestGetCompanySummaryInRoute( string customerCode, string routeName )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "customerCode", customerCode );
			Args.Add( "routeName", routeName );
				return await Post<Dictionary<string, string>, RouteCompanySummaryList>( Args, "GetCompanySummaryInRoute" ).ConfigureAwait( false );
		}

		public async Task<CustomerCodeCompanyNameList> RequestGetCustomerCodeCompanyNameList()
		{
				return await Post<string, CustomerCodeCompanyNameList>( "", "GetCustomerCodeCompanyNameList" ).ConfigureAwait( false );
		}

		public async Task<CustomerCodeList> RequestGetCustomerCodeList()
		{
				return await Post<string, CustomerCodeList>( "", "GetCustomerCodeList" ).ConfigureAwait( false );
		}

		public async Task<CompanyDetailList> RequestGetCustomerCompaniesDetailed( string customerName )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "customerName", customerName );
				return await Post<Dictionary<string, string>, CompanyDetailList>( Args, "GetCustomerCompaniesDetailed" ).ConfigureAwait( false );
		}

		public async Task<CompanySummaryList> RequestGetCustomerCompaniesSummary( string companyName )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "companyName", companyName );
				return await Post<Dictionary<string, string>, CompanySummaryList>( Args, "GetCustomerCompaniesSummary" ).ConfigureAwait( false );
		}

		public async Task<ResellersCustomerCompanyLookup> RequestGetCustomerCompanyAddress( string loginCode, string companyName )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "loginCode", loginCode );
			Args.Add( "companyName", companyName );
				return await Post<Dictionary<string, string>, ResellersCustomerCompanyLookup>( Args, "GetCustomerCompanyAddress" ).ConfigureAwait( false );
		}

		public async Task<CustomerCompaniesList> RequestGetCustomerCompanyAddressList( CompanyByAccountAndCompanyNameList requestObject )
		{
				return await Post<CompanyByAccountAndCompanyNameList, CustomerCompaniesList>( requestObject, "GetCustomerCompanyAddressList" ).ConfigureAwait( false );
		}

		public async Task<ResellersCustomerCompanyLookup> RequestGetCustomerCompanyBySecondaryId( string requestObject )
		{
				return await Post<string, ResellersCustomerCompanyLookup>( requestObject, "GetCustomerCompanyBySecondaryId" ).ConfigureAwait( false );
		}

		public async Task<CustomersRoutesBasic> RequestGetCustomersRoutesBasic( CustomerCodeList requestObject )
		{
				return await Post<CustomerCodeList, CustomersRoutesBasic>( requestObject, "GetCustomersRoutesBasic" ).ConfigureAwait( false );
		}

		public async Task<StaffLookupSummaryList> RequestGetDrivers()
		{
				return await Post<string, StaffLookupSummaryList>( "", "GetDrivers" ).ConfigureAwait( false );
		}

		public async Task<FormulaVariables> RequestGetFormulaVariables( string requestObject )
		{
				return await Post<string, FormulaVariables>( requestObject, "GetFormulaVariables" ).ConfigureAwait( false );
		}

		public async Task<GpsPoints> RequestGetGpsPoints( GpsDriverDateRange requestObject )
		{
				return await Post<GpsDriverDateRange, GpsPoints>( requestObject, "GetGpsPoints" ).ConfigureAwait( false );
		}

		public async Task<InventoryList> RequestGetInventory()
		{
				return await Post<string, InventoryList>( "", "GetInventory" ).ConfigureAwait( false );
		}

		public async Task<InventoryBarcode> RequestGetInventoryBarcode( string requestObject )
		{
				return await Post<string, InventoryBarcode>( requestObject, "GetInventoryBarcode" ).ConfigureAwait( false );
		}

		public async Task<Invoices> RequestGetInvoices( GetInvoices requestObject )
		{
				return await Post<GetInvoices, Invoices>( requestObject, "GetInvoices" ).ConfigureAwait( false );
		}

		public async Task<InvoiceAndTripsList> RequestGetInvoicesAndTrips( GetInvoices requestObject )
		{
				return await Post<GetInvoices, InvoiceAndTripsList>( requestObject, "GetInvoicesAndTrips" ).ConfigureAwait( false );
		}

		public async Task<LicenseKeys> RequestGetLicenseKeys()
		{
				return await Post<string, LicenseKeys>( "", "GetLicenseKeys" ).ConfigureAwait( false );
		}

		public async Task<Log> RequestGetLog( LogLookup requestObject )
		{
				return await Post<LogLookup, Log>( requestObject, "GetLog" ).ConfigureAwait( false );
		}

		public async Task<RecordLookupResponse> RequestGetLookupRecords( RecordLookup requestObject )
		{
				return await Post<RecordLookup, RecordLookupResponse>( requestObject, "GetLookupRecords" ).ConfigureAwait( false );
		}

		public async Task<MapApiKeys> RequestGetMapsApiKeys()
		{
				return await Post<string, MapApiKeys>( "", "GetMapsApiKeys" ).ConfigureAwait( false );
		}

		public async Task<string> RequestGetNextTripId()
		{
				return await Post<string, string>( "", "GetNextTripId" ).ConfigureAwait( false );
		}

		public async Task<OverridePackageList> RequestGetPackageOverridesByCompanyId( long requestObject )
		{
				return await Post<long, OverridePackageList>( requestObject, "GetPackageOverridesByCompanyId" ).ConfigureAwait( false );
		}

		public async Task<RedirectPackageList> RequestGetPackageRedirectsByCompanyId( long requestObject )
		{
				return await Post<long, RedirectPackageList>( requestObject, "GetPackageRedirectsByCompanyId" ).ConfigureAwait( false );
		}

		public async Task<PackageTypeList> RequestGetPackageTypes()
		{
				return await Post<string, PackageTypeList>( "", "GetPackageTypes" ).ConfigureAwait( false );
		}

		public async Task<PostcodesToZonesList> RequestGetPostalZones( string routeName, string postalCode, string zone )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "routeName", routeName );
			Args.Add( "postalCode", postalCode );
			Args.Add( "zone", zone );
				return await Post<Dictionary<string, string>, PostcodesToZonesList>( Args, "GetPostalZones" ).ConfigureAwait( false );
		}

		public async Task<PrimaryCompany> RequestGetPrimaryCompanyByCompanyName( string requestObject )
		{
				return await Post<string, PrimaryCompany>( requestObject, "GetPrimaryCompanyByCompanyName" ).ConfigureAwait( false );
		}

		public async Task<PrimaryCompany> RequestGetPrimaryCompanyByCustomerCode( string requestObject )
		{
				return await Post<string, PrimaryCompany>( requestObject, "GetPrimaryCompanyByCustomerCode" ).ConfigureAwait( false );
		}

		public async Task<PrimaryCompany> RequestGetPrimaryCompanyByLoginCode( string requestObject )
		{
				return await Post<string, PrimaryCompany>( requestObject, "GetPrimaryCompanyByLoginCode" ).ConfigureAwait( false );
		}

		public async Task<CustomerCodeList> RequestGetPrimaryCompanyList()
		{
				return await Post<string, CustomerCodeList>( "", "GetPrimaryCompanyList" ).ConfigureAwait( false );
		}

		public async Task<string> RequestGetProcessingResponse( long requestObject )
		{
				return await Post<long, string>( requestObject, "GetProcessingResponse" ).ConfigureAwait( false );
		}

		public async Task<CompanyAddress> RequestGetResellerCustomerCompany( string customerCode )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "customerCode", customerCode );
				return await Post<Dictionary<string, string>, CompanyAddress>( Args, "GetResellerCustomerCompany" ).ConfigureAwait( false );
		}

		/// <summary>
		/// The keys u and p are sent exactly as written, in the JSON body rather than in the URL.
		/// </summary>
		public async Task<CustomerLogin> RequestGetResellerCustomerLoginCredentials( string u, string p )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "u", u );
			Args.Add( "p", p );
				return await Post<Dictionary<string, string>, CustomerLogin>( Args, "GetResellerCustomerLoginCredentials" ).ConfigureAwait( false );
		}

		public async Task<RouteManifest> RequestGetRouteManifest( RouteManifestRequest requestObject )
		{
				return await Post<RouteManifestRequest, RouteManifest>( requestObject, "GetRouteManifest" ).ConfigureAwait( false );
		}

		public async Task<CustomerRoutesScheduleList> RequestGetRoutesForCustomers( CustomerCodeList requestObject )
		{
				return await Post<CustomerCodeList, CustomerRoutesScheduleList>( requestObject, "GetRoutesForCustomers" ).ConfigureAwait( false );
		}

		public async Task<Schedules> RequestGetSchedules()
		{
				return await Post<string, Schedules>( "", "GetSchedules" ).ConfigureAwait( false );
		}

		public async Task<ServiceLevelResult> RequestGetServiceLevel( string requestObject )
		{
				return await Post<string, ServiceLevelResult>( requestObject, "GetServiceLevel" ).ConfigureAwait( false );
		}

		public async Task<ServiceLevelColours> RequestGetServiceLevelColours()
		{
				return await Post<string, ServiceLevelColours>( "", "GetServiceLevelColours" ).ConfigureAwait( false );
		}

		public async Task<ServiceLevelList> RequestGetServiceLevels()
		{
				return await Post<string, ServiceLevelList>( "", "GetServiceLevels" ).ConfigureAwait( false );
		}

		public async Task<ServiceLevelListDetailed> RequestGetServiceLevelsDetailed()
		{
				return await Post<string, ServiceLevelListDetailed>( "", "GetServiceLevelsDetailed" ).ConfigureAwait( false );
		}

		public async Task<WebLogCarrierList> RequestGetSOAPCarrierList()
		{
				return await Post<string, WebLogCarrierList>( "", "GetSOAPCarrierList" ).ConfigureAwait( false );
		}

		public async Task<string> RequestGetSOAPLogContents( string carrierId, string logType, string logName )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "carrierId", carrierId );
			Args.Add( "logType", logType );
			Args.Add( "logName", logName );
				return await Post<Dictionary<string, string>, string>( Args, "GetSOAPLogContents" ).ConfigureAwait( false );
		}

		public async Task<WebLogList> RequestGetSOAPLogList( string carrierId )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "carrierId", carrierId );
				return await Post<Dictionary<string, string>, WebLogList>( Args, "GetSOAPLogList" ).ConfigureAwait( false );
		}

		public async Task<WebLogList> RequestGetSOAPLogs( string carrierId, string jobType )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "carrierId", carrierId );
			Args.Add( "jobType", jobType );
				return await Post<Dictionary<string, string>, WebLogList>( Args, "GetSOAPLogs" ).ConfigureAwait( false );
		}

		public async Task<StaffList> RequestGetStaff()
		{
				return await Post<string, StaffList>( "", "GetStaff" ).ConfigureAwait( false );
		}

		public async Task<StaffAndRolesList> RequestGetStaffAndRoles()
		{
				return await Post<string, StaffAndRolesList>( "", "GetStaffAndRoles" ).ConfigureAwait( false );
		}

		public async Task<Staff> RequestGetStaffMember( string staffId )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "staffId", staffId );
				return await Post<Dictionary<string, string>, Staff>( Args, "GetStaffMember" ).ConfigureAwait( false );
		}

		public async Task<Notes> RequestGetStaffNotes( string staffId )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "staffId", staffId );
				return await Post<Dictionary<string, string>, Notes>( Args, "GetStaffNotes" ).ConfigureAwait( false );
		}

		public async Task<StaffShifts> RequestGetStaffShifts()
		{
				return await Post<string, StaffShifts>( "", "GetStaffShifts" ).ConfigureAwait( false );
		}

		public async Task<Trip> RequestGetTrip( GetTrip requestObject )
		{
				return await Post<GetTrip, Trip>( requestObject, "GetTrip" ).ConfigureAwait( false );
		}

		public async Task<TripIdList> RequestGetTripIdsByStatusAndLocationAndServiceLevel( StatusAndLocationAndServiceLevel requestObject )
		{
				return await Post<StatusAndLocationAndServiceLevel, TripIdList>( requestObject, "GetTripIdsByStatusAndLocationAndServiceLevel" ).ConfigureAwait( false );
		}


		public async Task<TripList> RequestGetTrips( TripIdList requestObject )
		{
				return await Post<TripIdList, TripList>( requestObject, "GetTrips" ).ConfigureAwait( false );
		}

		public async Task<TripList> RequestGetTripsByBillingPeriod( GetTripsByBillingPeriod requestObject )
		{
				return await Post<GetTripsByBillingPeriod, TripList>( requestObject, "GetTripsByBillingPeriod" ).ConfigureAwait( false );
		}

		public async Task<TripList> RequestGetTripsByStatus( StatusRequest requestObject )
		{
				return await Post<StatusRequest, TripList>( requestObject, "GetTripsByStatus" ).ConfigureAwait( false );
		}

		/// <summary>
		/// accountId is wrapped in an object under the key accountId.
		/// </summary>
		public async Task<TripList> RequestGetTripsForAccount( string accountId )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "accountId", accountId );
				return await Post<Dictionary<string, string>, TripList>( Args, "GetTripsForAccount" ).ConfigureAwait( false );
		}

		/// <summary>
		/// Unlike RequestGetTripsForAccount, the argument here is sent as a bare JSON string, not
		/// wrapped in an object.
		/// </summary>
		public async Task<TripList> RequestGetTripsForDriver( string requestObject )
		{
				return await Post<string, TripList>( requestObject, "GetTripsForDriver" ).ConfigureAwait( false );
		}

		public async Task<TripList> RequestGetTripsStartingWith( SearchTripsByStatus requestObject )
		{
				return await Post<SearchTripsByStatus, TripList>( requestObject, "GetTripsStartingWith" ).ConfigureAwait( false );
		}

		public async Task<WebLogCarrierList> RequestGetWebJobCarrierList()
		{
				return await Post<string, WebLogCarrierList>( "", "GetWebJobCarrierList" ).ConfigureAwait( false );
		}

		public async Task<string> RequestGetWebJobContents( string carrierId, string jobType, string jobName )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "carrierId", carrierId );
			Args.Add( "jobType", jobType );
			Args.Add( "jobName", jobName );
				return await Post<Dictionary<string, string>, string>( Args, "GetWebJobContents" ).ConfigureAwait( false );
		}

		public async Task<WebLogList> RequestGetWebJobList( string carrierId )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "carrierId", carrierId );
				return await Post<Dictionary<string, string>, WebLogList>( Args, "GetWebJobList" ).ConfigureAwait( false );
		}

		public async Task<WebLogList> RequestGetWebJobs( string carrierId, string jobType )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "carrierId", carrierId );
			Args.Add( "jobType", jobType );
				return await Post<Dictionary<string, string>, WebLogList>( Args, "GetWebJobs" ).ConfigureAwait( false );
		}

		public async Task RequestGps( GpsPoints requestObject )
		{
				await Post<GpsPoints, string>( requestObject, "Gps" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestHasLoginCode( string requestObject )
		{
				return await Post<string, bool>( requestObject, "HasLoginCode" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestHasRoute( string customerCode, string routeName )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "customerCode", customerCode );
			Args.Add( "routeName", routeName );
				return await Post<Dictionary<string, string>, bool>( Args, "HasRoute" ).ConfigureAwait( false );
		}

		public async Task<long> RequestImportCustomers( AddUpdateCustomer requestObject )
		{
				return await Post<AddUpdateCustomer, long>( requestObject, "ImportCustomers" ).ConfigureAwait( false );
		}

		public async Task<long> RequestImportRoutes( RouteAndCompanyAddresses requestObject )
		{
				return await Post<RouteAndCompanyAddresses, long>( requestObject, "ImportRoutes" ).ConfigureAwait( false );
		}

		public async Task<Settings> RequestImportSettings()
		{
				return await Post<string, Settings>( "", "ImportSettings" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestIsDebug()
		{
				return await Post<string, bool>( "", "IsDebug" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestIsDriver( string requestObject )
		{
				return await Post<string, bool>( requestObject, "IsDriver" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestIsIds()
		{
				return await Post<string, bool>( "", "IsIds" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestIsNewCarrier()
		{
				return await Post<string, bool>( "", "IsNewCarrier" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestIsPasswordValid( string requestObject )
		{
				return await Post<string, bool>( requestObject, "IsPasswordValid" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestIsProcessRunning( long requestObject )
		{
				return await Post<long, bool>( requestObject, "IsProcessRunning" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestIsTripIdValid( string requestObject )
		{
				return await Post<string, bool>( requestObject, "IsTripIdValid" ).ConfigureAwait( false );
		}

		public async Task RequestLocationDeliveries( LocationDeliveries requestObject )
		{
				await Post<LocationDeliveries, string>( requestObject, "LocationDeliveries" ).ConfigureAwait( false );
		}

		/// <summary>
		/// Eight keys are sent exactly as written. RequestLoginAsDriver and
		/// RequestResellerCustomerLogin build the same object and differ only in the action.
		/// </summary>
		public async Task<string> RequestLogin( string pgm, string c, string u, string p, string t, string v, string d, string ut )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "pgm", pgm );
			Args.Add( "c", c );
			Args.Add( "u", u );
			Args.Add( "p", p );
			Args.Add( "t", t );
			Args.Add( "v", v );
			Args.Add( "d", d );
			Args.Add( "ut", ut );
				// The reply is returned, not stored; AuthorisationToken keeps its old value until
				// the caller sets it.
				return await Post<Dictionary<string, string>, string>( Args, "Login" ).ConfigureAwait( false );
		}

		public async Task<string> RequestLoginAsDriver( string pgm, string c, string u, string p, string t, string v, string d, string ut )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "pgm", pgm );
			Args.Add( "c", c );
			Args.Add( "u", u );
			Args.Add( "p", p );
			Args.Add( "t", t );
			Args.Add( "v", v );
			Args.Add( "d", d );
			Args.Add( "ut", ut );
				return await Post<Dictionary<string, string>, string>( Args, "LoginAsDriver" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestLogSOAP( WebLog requestObject )
		{
				return await Post<WebLog, bool>( requestObject, "LogSOAP" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestLogWebJob( WebLog requestObject )
		{
				return await Post<WebLog, bool>( requestObject, "LogWebJob" ).ConfigureAwait( false );
		}

		public async Task<MenuPreference> RequestMenuPreferences()
		{
				return await Post<string, MenuPreference>( "", "MenuPreferences" ).ConfigureAwait( false );
		}

		public async Task RequestPickupByBarcode( PickupByBarcode requestObject )
		{
				await Post<PickupByBarcode, string>( requestObject, "PickupByBarcode" ).ConfigureAwait( false );
		}

		/// <summary>
		/// Ping and PingTime also go through the retry in Post, so a first failure costs one more
		/// attempt before null or 0 is returned.
		/// </summary>
		public async Task<string> RequestPing()
		{
				return await Post<string, string>( "", "Ping" ).ConfigureAwait( false );
		}

		public async Task<long> RequestPingTime()
		{
				return await Post<string, long>( "", "PingTime" ).ConfigureAwait( false );
		}

		/// <summary>
		/// These actions take types from the _Customers alias; their request paths are built the
		/// same way as for every other action.
		/// </summary>
		public async Task RequestLANVARIA_AddUpdateInventory( _Customers.Lanvaria.LanvariaInventoryList requestObject )
		{
				await Post<_Customers.Lanvaria.LanvariaInventoryList, string>( requestObject, "LANVARIA_AddUpdateInventory" ).ConfigureAwait( false );
		}

		public async Task RequestLANVARIA_AddUpdateRoutes( _Customers.Lanvaria.LanvariaRoutes requestObject )
		{
				await Post<_Customers.Lanvaria.LanvariaRoutes, string>( requestObject, "LANVARIA_AddUpdateRoutes" ).ConfigureAwait( false );
		}

		public async Task RequestLANVARIA_ClaimSatchels( _Customers.Lanvaria.ClaimSatchels requestObject )
		{
				await Post<_Customers.Lanvaria.ClaimSatchels, string>( requestObject, "LANVARIA_ClaimSatchels" ).ConfigureAwait( false );
		}

		public async Task RequestLANVARIA_ClaimTrips( _Customers.Lanvaria.ClaimTrips requestObject )
		{
				await Post<_Customers.Lanvaria.ClaimTrips, string>( requestObject, "LANVARIA_ClaimTrips" ).ConfigureAwait( false );
		}

		public async Task RequestLANVARIA_DeleteInventory( _Customers.Lanvaria.LanvariaInventoryList requestObject )
		{
				await Post<_Customers.Lanvaria.LanvariaInventoryList, string>( requestObject, "LANVARIA_DeleteInventory" ).ConfigureAwait( false );
		}

		public async Task RequestLANVARIA_DeletePostcodes( _Customers.Lanvaria.LanvariaDeletePostCodes requestObject )
		{
				await Post<_Customers.Lanvaria.LanvariaDeletePostCodes, string>( requestObject, "LANVARIA_DeletePostcodes" ).ConfigureAwait( false );
		}

		public async Task RequestLANVARIA_DeleteRoutes( _Customers.Lanvaria.LanvariaDeleteRoutes requestObject )
		{
				await Post<_Customers.Lanvaria.LanvariaDeleteRoutes, string>( requestObject, "LANVARIA_DeleteRoutes" ).ConfigureAwait( false );
		}

		public async Task<TripList> RequestLANVARIA_FindTripsDetailedUpdatedSince( _Customers.Lanvaria.LanvariaFindSince requestObject )
		{
				return await Post<_Customers.Lanvaria.LanvariaFindSince, TripList>( requestObject, "LANVARIA_FindTripsDetailedUpdatedSince" ).ConfigureAwait( false );
		}

		public async Task RequestLANVARIA_Futile( _Customers.Lanvaria.Futile requestObject )
		{
				await Post<_Customers.Lanvaria.Futile, string>( requestObject, "LANVARIA_Futile" ).ConfigureAwait( false );
		}

		public async Task<_Customers.Lanvaria.LanvariaInventoryList> RequestLANVARIA_GetInventory()
		{
				return await Post<string, _Customers.Lanvaria.LanvariaInventoryList>( "", "LANVARIA_GetInventory" ).ConfigureAwait( false );
		}

		public async Task<_Customers.Lanvaria.LanvariaRoutes> RequestLANVARIA_GetRoutes()
		{
				return await Post<string, _Customers.Lanvaria.LanvariaRoutes>( "", "LANVARIA_GetRoutes" ).ConfigureAwait( false );
		}

		public async Task<long> RequestLANVARIA_PostCodeToRouteImport( string requestObject )
		{
				return await Post<string, long>( requestObject, "LANVARIA_PostCodeToRouteImport" ).ConfigureAwait( false );
		}

		public async Task RequestLANVARIA_ResendeBOL( string tripId, string emailAddress )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "tripId", tripId );
			Args.Add( "emailAddress", emailAddress );
				await Post<Dictionary<string, string>, string>( Args, "LANVARIA_ResendeBOL" ).ConfigureAwait( false );
		}

		public async Task RequestLANVARIA_UpdateSatchel( _Customers.Lanvaria.Satchel requestObject )
		{
				await Post<_Customers.Lanvaria.Satchel, string>( requestObject, "LANVARIA_UpdateSatchel" ).ConfigureAwait( false );
		}

		/// <summary>
		/// Returns the TripUpdate deserialized from the reply, a separate object from
		/// requestObject, or null after a failure.
		/// </summary>
		public async Task<TripUpdate> RequestLANVARIA_updateTripDetailedQuick( TripUpdate requestObject )
		{
				return await Post<TripUpdate, TripUpdate>( requestObject, "LANVARIA_updateTripDetailedQuick" ).ConfigureAwait( false );
		}

		public async Task RequestLANVARIA_VerifySatchel( _Customers.Lanvaria.VerifySatchel requestObject )
		{
				await Post<_Customers.Lanvaria.VerifySatchel, string>( requestObject, "LANVARIA_VerifySatchel" ).ConfigureAwait( false );
		}

		public async Task<Preferences> RequestPreferences()
		{
				return await Post<string, Preferences>( "", "Preferences" ).ConfigureAwait( false );
		}

		public async Task<PriorityDriverCommissions> RequestPriorityGetDriverCommission( PriorityDriverCommissionRange requestObject )
		{
				return await Post<PriorityDriverCommissionRange, PriorityDriverCommissions>( requestObject, "PriorityGetDriverCommission" ).ConfigureAwait( false );
		}

		public async Task<PriorityDeviceRoutes> RequestPriorityGetRouteNamesForDevice()
		{
				return await Post<string, PriorityDeviceRoutes>( "", "PriorityGetRouteNamesForDevice" ).ConfigureAwait( false );
		}

		public async Task<TripList> RequestPriorityGetUnCalculatedDriverCommission( DateTimeOffset requestObject )
		{
				// Posts a DateTimeOffset, written in Json.NET's default date form, and gets a
				// TripList back.
				return await Post<DateTimeOffset, TripList>( requestObject, "PriorityGetUnCalculatedDriverCommission" ).ConfigureAwait( false );
		}

		public async Task<TripList> RequestPriorityGetUnCalculatedDriverCommissionForDriver( PriorityDriverCommissionRange requestObject )
		{
				return await Post<PriorityDriverCommissionRange, TripList>( requestObject, "PriorityGetUnCalculatedDriverCommissionForDriver" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestPriorityUpdateDriverCommission( UpdateDriverCommission requestObject )
		{
				return await Post<UpdateDriverCommission, bool>( requestObject, "PriorityUpdateDriverCommission" ).ConfigureAwait( false );
		}

		public async Task RequestPriorityUpdatePickupAddress( UpdatePickupAddress requestObject )
		{
				await Post<UpdatePickupAddress, string>( requestObject, "PriorityUpdatePickupAddress" ).ConfigureAwait( false );
		}

		public async Task RequestPushTripsToDriver( string requestObject )
		{
				await Post<string, string>( requestObject, "PushTripsToDriver" ).ConfigureAwait( false );
		}

		public async Task RequestRemoveCompaniesFromRoute( RouteCompanyList requestObject )
		{
				await Post<RouteCompanyList, string>( requestObject, "RemoveCompaniesFromRoute" ).ConfigureAwait( false );
		}

		public async Task RequestRenameRole( RoleRename requestObject )
		{
				await Post<RoleRename, string>( requestObject, "RenameRole" ).ConfigureAwait( false );
		}

		public async Task RequestRenameRoute( string programName, string customerCode, string oldRouteName, string newRouteName )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "programName", programName );
			Args.Add( "customerCode", customerCode );
			Args.Add( "oldRouteName", oldRouteName );
			Args.Add( "newRouteName", newRouteName );
				// The old and new names travel together in one object, so the rename is a single
				// request.
				await Post<Dictionary<string, string>, string>( Args, "RenameRoute" ).ConfigureAwait( false );
		}

		public async Task RequestRenameStaffNote( string programName, string staffId, string oldNoteName, string newNoteName )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "programName", programName );
			Args.Add( "staffId", staffId );
			Args.Add( "oldNoteName", oldNoteName );
			Args.Add( "newNoteName", newNoteName );
				await Post<Dictionary<string, string>, string>( Args, "RenameStaffNote" ).ConfigureAwait( false );
		}

		public async Task<ReportReply> RequestReport( Report requestObject )
		{
				return await Post<Report, ReportReply>( requestObject, "Report" ).ConfigureAwait( false );
		}

		public async Task<string> RequestResellerCustomerLogin( string pgm, string c, string u, string p, string t, string v, string d, string ut )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "pgm", pgm );
			Args.Add( "c", c );
			Args.Add( "u", u );
			Args.Add( "p", p );
			Args.Add( "t", t );
			Args.Add( "v", v );
			Args.Add( "d", d );
			Args.Add( "ut", ut );
				return await Post<Dictionary<string, string>, string>( Args, "ResellerCustomerLogin" ).ConfigureAwait( false );
		}

		public async Task<Roles> RequestRoles()
		{
				return await Post<string, Roles>( "", "Roles" ).ConfigureAwait( false );
		}

		public async Task<RouteLookupSummaryList> RequestRouteLookup( RouteLookup requestObject )
		{
				return await Post<RouteLookup, RouteLookupSummaryList>( requestObject, "RouteLookup" ).ConfigureAwait( false );
		}

		public async Task<WebLogList> RequestSearchSOAPLogs( WebLogSearch requestObject )
		{
				return await Post<WebLogSearch, WebLogList>( requestObject, "SearchSOAPLogs" ).ConfigureAwait( false );
		}

		public async Task<TripList> RequestSearchTrips( SearchTrips requestObject )
		{
				return await Post<SearchTrips, TripList>( requestObject, "SearchTrips" ).ConfigureAwait( false );
		}

		public async Task<WebLogList> RequestSearchWebJobLogs( WebLogSearch requestObject )
		{
				return await Post<WebLogSearch, WebLogList>( requestObject, "SearchWebJobLogs" ).ConfigureAwait( false );
		}

		public async Task RequestSendEmail( Email requestObject )
		{
				await Post<Email, string>( requestObject, "SendEmail" ).ConfigureAwait( false );
		}

		public async Task RequestSetCommissionCalculated( string tripId )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "tripId", tripId );
				await Post<Dictionary<string, string>, string>( Args, "SetCommissionCalculated" ).ConfigureAwait( false );
		}

		public async Task RequestSignOut( SignOut requestObject )
		{
				await Post<SignOut, string>( requestObject, "SignOut" ).ConfigureAwait( false );
		}

		public async Task RequestSoapError( CrashReport requestObject )
		{
				await Post<CrashReport, string>( requestObject, "SoapError" ).ConfigureAwait( false );
		}

		public async Task<StaffLookupSummaryList> RequestStaffLookup( StaffLookup requestObject )
		{
				return await Post<StaffLookup, StaffLookupSummaryList>( requestObject, "StaffLookup" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestStaffMemberExists( string requestObject )
		{
				return await Post<string, bool>( requestObject, "StaffMemberExists" ).ConfigureAwait( false );
		}

		public async Task<Roles> RequestStaffMemberRoles( string requestObject )
		{
				return await Post<string, Roles>( requestObject, "StaffMemberRoles" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestStartSchedule()
		{
				return await Post<string, bool>( "", "StartSchedule" ).ConfigureAwait( false );
		}

		public async Task<string> RequestStartUpSite()
		{
				return await Post<string, string>( "", "StartUpSite" ).ConfigureAwait( false );
		}

		/// <summary>
		/// Sends and receives the same type; the result is a new object deserialized from the
		/// reply, or null after a failure.
		/// </summary>
		public async Task<StorageTest> RequestTestStorage( StorageTest requestObject )
		{
				return await Post<StorageTest, StorageTest>( requestObject, "TestStorage" ).ConfigureAwait( false );
		}

		/// <summary>
		/// As with the other Task methods, a failed call reaches the caller as an exception only
		/// while RethrowCommunicationsException is set.
		/// </summary>
		public async Task RequestThrowSystemLogException( string requestObject )
		{
				await Post<string, string>( requestObject, "ThrowSystemLogException" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestTripExits( string requestObject )
		{
				return await Post<string, bool>( requestObject, "TripExits" ).ConfigureAwait( false );
		}

		public async Task RequestTripReadByDriver( string program, string tripId )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "program", program );
			Args.Add( "tripId", tripId );
				await Post<Dictionary<string, string>, string>( Args, "TripReadByDriver" ).ConfigureAwait( false );
		}

		public async Task RequestTripReceivedByDevice( string program, string tripId )
		{
			var Args = new Dictionary<string, string>();
			Args.Add( "program", program );
			Args.Add( "tripId", tripId );
				await Post<Dictionary<string, string>, string>( Args, "TripReceivedByDevice" ).ConfigureAwait( false );
		}

		public async Task RequestUpdateCompanyShifts( UpdateCompanyShifts requestObject )
		{
				await Post<UpdateCompanyShifts, string>( requestObject, "UpdateCompanyShifts" ).ConfigureAwait( false );
		}

		public async Task<bool> RequestUpdateCustomerCompany( UpdateCustomerCompany requestObject )
		{
				return await Post<UpdateCustomerCompany, bool>( requestObject, "UpdateCustomerCompany" ).ConfigureAwait( false );
		}

		public async Task RequestUpdateImportSettings( Settings requestObject )
		{
				await Post<Settings, string>( requestObject, "UpdateImportSettings" ).ConfigureAwait( false );
		}

		public async Task RequestUpdateOptionsInRoute( RouteUpdate requestObject )
		{
				await Post<RouteUpdate, string>( requestObject, "UpdateOptionsInRoute" ).ConfigureAwait( false );
		}

		public async Task RequestUpdatePreference( Preference requestObject )
		{
				await Post<Preference, string>( requestObject, "UpdatePreference" ).ConfigureAwait( false );
		}

		public async Task RequestUpdateRouteSchedule( RouteScheduleUpdate requestObject )
		{
				await Post<RouteScheduleUpdate, string>( requestObject, "UpdateRouteSchedule" ).ConfigureAwait( false );
		}

		public async Task RequestUpdateStaffMember( UpdateStaffMemberWithRolesAndZones requestObject )
		{
				await Post<UpdateStaffMemberWithRolesAndZones, string>( requestObject, "UpdateStaffMember" ).ConfigureAwait( false );
		}

		public async Task RequestUpdateStaffShifts( StaffShiftsUpdate requestObject )
		{
				await Post<StaffShiftsUpdate, string>( requestObject, "UpdateStaffShifts" ).ConfigureAwait( false );
		}

		public async Task RequestUpdateTripFromDevice( DeviceTripUpdate requestObject )
		{
				await Post<DeviceTripUpdate, string>( requestObject, "UpdateTripFromDevice" ).ConfigureAwait( false );
		}

		public async Task RequestUpdateTripServiceLevel( TripServiceLevelUpdate requestObject )
		{
				await Post<TripServiceLevelUpdate, string>( requestObject, "UpdateTripServiceLevel" ).ConfigureAwait( false );
		}

		public async Task RequestUpdateTripStatus( TripUpdateStatus requestObject )
		{
				await Post<TripUpdateStatus, string>( requestObject, "UpdateTripStatus" ).ConfigureAwait( false );
		}

		public async Task RequestUploadImage( Images requestObject )
		{
				// The whole Images object is serialized into one request body and must go through
				// within the client's Timeout set in the constructor.
				await Post<Images, string>( requestObject, "UploadImage" ).ConfigureAwait( false );
		}

		public async Task<AddressValidList> RequestValidateAddresses( AddressValidationList requestObject )
		{
				return await Post<AddressValidationList, AddressValidList>( requestObject, "ValidateAddresses" ).ConfigureAwait( false );
		}

		/// <summary>
		/// Last of the Request methods. Like the others, it depends only on the generic Post and
		/// this instance's AuthorisationToken.
		/// </summary>
		public async Task<Zones> RequestZones()
		{
				return await Post<string, Zones>( "", "Zones" ).ConfigureAwait( false );
		}
	}
}

using Ids;
using Protocol.Data;
using System;
using System.Threading.Tasks;
using Utils;

namespace AzureRemoteService
{
	/// <summary>
	/// This class handles all Azure communication.
	/// </summary>
	public class Azure															// Note that this is not sealed as it is 'fake'ed for testing
	{
		public const string PRODUCTION_END_POINT = "https://live-server.example";
		public const string ALPHA_TRW_END_POINT = "https://test-one.example";
		public const string ALPHAC_END_POINT = "https://test-two.example";
		public const string BETA_END_POINT = "https://staging-server.example";
		public const string ROWAN_END_POINT = "https://test-three.example";
		public const string SCHEDULES_END_POINT = "https://timetable-server.example";
		/// <summary>
		/// 7 * 24 * 3600 = 604800 seconds, the lifetime given to tokens built by the auth-token
		/// callback.
		/// </summary>
		public const int ENCRYPTION_TIMEOUT_IN_SECONDS = 7 * 24 * 3600;         // 7 days
		public const string TIME_ERROR = "TimeError";

		/// <summary>
		/// Defines which slot is in production - i.e. used when carriers normally connect.
		/// </summary>
		public static SLOT Slot = SLOT.PRODUCTION;

		/// <summary>
		/// The address given on the command line as /ENDPOINT=&lt;address&gt; (e.g. a server on this machine).
		/// When set, every new client connects there instead of the slot or carrier end point.
		/// </summary>
		public static string EndPointOverride = Array.Find(Environment.GetCommandLineArgs(), A => A.Trim().StartsWith(END_POINT_ARGUMENT, StringComparison.OrdinalIgnoreCase))?.Trim().Substring(END_POINT_ARGUMENT.Length);
		public const string END_POINT_ARGUMENT = "/ENDPOINT=";

		public enum AZURE_CONNECTION_STATUS { ERROR, TIME_ERROR, OK, }
		public enum SLOT { PRODUCTION, ALPHAC, BETA, ALPHA_TRW, ALPHAR, SCHEDULES }

		/// <summary>
		/// Guards only the NoListeners flag; the client is locked separately so the two never wait
		/// on each other.
		/// </summary>
		private static readonly object LockObject = new object();           // Used to lock resources
		private static readonly object ClientLock = new object();           // Used to lock changing Client

		/// <summary>
		/// Useful during testing to prevent listeners on backup servers being created.
		/// </summary>
		public static bool NoListeners
		{
			get { lock (LockObject) return _NoListeners; }
			set { lock (LockObject) _NoListeners = value; }
		}
		static bool _NoListeners;

		/// <summary>
		/// This is ugly - but necessary at present
		/// </summary>
		public static bool DebugServer { get; set; }

		/// <summary>
		/// This sort-of singleton is the default client to be used for communicating with the server.
		/// Use for non-global cases
		/// </summary>
		public static InternalClient Client
		{
			// Lazily creates an anonymous client with empty program, carrier and user, which
			// resolves to the production endpoint unless Slot says otherwise.
			get { lock (ClientLock) return _Client ?? (_Client = new InternalClient("", "", "")); }
			private set
			{
				lock (ClientLock)
				{
					// The old client is disposed 600000 ms (ten minutes) later so requests still
					// running on it can finish.
					InternalClient C = _Client;																// Capture current value to dispose 
					if (C != null)
						Tasks.RunVoid(600_000,																// Delay tidy so current operation doesn't block / cancel
																											// MonitorProgress.KillAzureConnections etc needs to work still
							() =>
							{
								try { C.Dispose(); }														// Dispose threading resources
								catch { }                                                                   // No action needed
							});

					_Client = value;
				}
			}
		}
		static InternalClient _Client;

		/// <summary>
		/// Note that the current instance of Azure is NOT changed here - it is the callers' responsibility to do that.
		/// </summary>
		public static async Task<(AZURE_CONNECTION_STATUS, InternalClient)> LogInNoGlobal(string pgm, string carrierId, string userName, string password, bool isDriver = false)
		{
			// The new client is built before login so a failed attempt never touches the shared
			// default client.
			InternalClient NewClient = new InternalClient(pgm, carrierId, userName);

			AZURE_CONNECTION_STATUS Status = await NewClient.LogIn(password, isDriver);
			if (Status != AZURE_CONNECTION_STATUS.OK)												// If failed wipe out connection
			{
				// On failure the caller gets a null client, so it must check the status before
				// using it.
				NewClient.Dispose();

				return (Status, null);
			}

			return (Status, NewClient);
		}

		/// <summary>
		/// Logs in and, on success, replaces the default client
		/// </summary>
		public static async Task<(AZURE_CONNECTION_STATUS, InternalClient)> LogIn(string pgm, string carrierId, string userName, string password, bool isDriver = false)
		{
			var Result = await LogInNoGlobal(pgm, carrierId, userName, password, isDriver).ConfigureAwait(false);
			// Only a successful login replaces the default; failures leave the previous client in
			// place.
			if (Result.Item1 == AZURE_CONNECTION_STATUS.OK) Client = Result.Item2;   // Replace to new connection
			return Result;
		}

		/// <summary>
		/// The standard reseller login mechanism
		/// </summary>
		public static async Task<(AZURE_CONNECTION_STATUS, string carrier, string logInName, string accountId, bool enabled)> LogIn(string pgm, string loginCode, string password)
		{
			// Both the code and the password are sent as time-limited tokens; trailing password
			// whitespace is dropped but leading is kept.
			string Lc = loginCode.Trim().ToTimeLimitedToken();							// Login codes must now be provided - so they are time limited
			string Pw = password.TrimEnd();
			string P = Pw.ToTimeLimitedToken();

			// This request goes through the current default client, which is never replaced by
			// this overload.
			CustomerLogin Credentials = await Client.RequestGetResellerCustomerLoginCredentials(Lc, P);

			// A null response, a rejected pair or a disabled account all fall through to ERROR.
			if (Credentials != null && Credentials.Ok && Credentials.Enabled)							// Valid login code and password combination and enabled
			{
				(string C, bool Ok) = Credentials.CarrierId.FromTimeLimitedToken();
				if (Ok)
				{
					(string Un, Ok) = Credentials.UserName.FromTimeLimitedToken();
					if (Ok)
					{
						(string AccId, Ok) = Credentials.AccountId.FromTimeLimitedToken();
						if (Ok)
						{
							string	Result
								=	await Client.RequestResellerCustomerLogin(
									pgm, Lc, P,
									Un.ToTimeLimitedToken(),
									DateTimeOffset.Now.Offset.Hours.ToString(),
									"User",
									"f",
									DateTime.UtcNow.Ticks.ToString().ToTimeLimitedToken());

							// Only the TIME_ERROR reply is treated as failure; any other reply,
							// including null, counts as OK.
							return Result != TIME_ERROR ? (AZURE_CONNECTION_STATUS.OK, C, Un, AccId, Credentials.Enabled) : (AZURE_CONNECTION_STATUS.TIME_ERROR, "", "", "", false);
						}
					}
				}
			}

			// Enabled is still reported when the account exists but is disabled, so callers can
			// tell that case apart.
			return (AZURE_CONNECTION_STATUS.ERROR, "", "", "", Credentials?.Enabled ?? false);
		}

		/// <summary>
		/// This is (quasi-)protected so only real Azure object internals use it
		/// </summary>
		public class InternalEndpointClient : IdsClient
		{
			/// <summary>
			/// Kept so subclasses can open listeners against the same server the client was built
			/// for.
			/// </summary>
			protected readonly string EndPoint;

			/// <summary>
			/// Creates the IdsClient object but doesn't login or listen for updates - it requires the caller to do all that
			/// </summary>
			public InternalEndpointClient(string endPoint) : base(endPoint, 300) => EndPoint = endPoint;	// EndPoint needs to be available to descendants

			/// <summary>
			/// Returns the endpoint to use based on the end point chosen and the carrier
			/// </summary>
			protected static string GetEndpoint(string carrierId)
				=> EndPointOverride ?? Slot switch
					{
						SLOT.ALPHA_TRW  => ALPHA_TRW_END_POINT,
						SLOT.SCHEDULES  => SCHEDULES_END_POINT,
						SLOT.ALPHAC     => ALPHAC_END_POINT,
						SLOT.BETA       => BETA_END_POINT,
						SLOT.ALPHAR     => ROWAN_END_POINT,
						_               =>	carrierId.TrimToUpper() switch											// If not a test end point Connect by carrier - allows for data isolation for geographic safety
											{
												"" => PRODUCTION_END_POINT,
												"SAMPLEUSERA" => ALPHA_TRW_END_POINT,
												"SAMPLEUSERB" => ALPHA_TRW_END_POINT,
												"LOOPBACKTEST" => ALPHA_TRW_END_POINT,
												"SAMPLEUSERC" => ALPHAC_END_POINT,
												"INTEXP" => ALPHA_TRW_END_POINT,
												var Id => Id.StartsWith("TEST", StringComparison.OrdinalIgnoreCase) || Id.EndsWith("TEST", StringComparison.OrdinalIgnoreCase) ? ALPHA_TRW_END_POINT : PRODUCTION_END_POINT,
											},
					};
		}

		/// <summary>
		/// This is (quasi-)protected so only real internal Azure code uses it
		/// </summary>
		public class InternalClient : InternalEndpointClient
		{
			public readonly string ProgramName;
			public readonly string CarrierId;
			public readonly string UserName;

			private bool SignedIn;
			private System.Threading.CancellationTokenSource CancellationTokenSource;
			private System.Timers.Timer ReLoginTimer;

			/// <summary>
			/// Serialises reads and writes of AuthorisationToken between callers and the re-login
			/// timer.
			/// </summary>
			readonly object ReLoginLockObject = new object();						// Used to lock the auth token

			public string AuthToken
			{
				get
				{
					// The timer is created on the first read, so a client whose token is never
					// read never re-logs in.
					if (ReLoginTimer == null)															// First call set up the timer
					{
						// 24 * 3600 * 1000 = 86400000 ms, a daily refresh that repeats until the
						// timer is stopped.
						ReLoginTimer = new System.Timers.Timer(24 * 3600 * 1000) { AutoReset = true };	// We need to keep logging in per server requirements
						ReLoginTimer.Elapsed += async (_, _) =>
						{
							try
							{
								// Refreshes through this instance.
								string Result = await RequestReLogin();

								// A null or undecodable reply keeps the current token, and
								// exceptions are swallowed so the timer keeps running.
								if (Result != null)
								{
									(string Value, bool Ok) = Result.FromTimeLimitedToken();
									if (Ok)
									{
										lock (ReLoginLockObject) AuthorisationToken = Value;	            // Do update in lock
									}
								}
							}
							catch { }
						};

						ReLoginTimer.Start();
					}

					lock (ReLoginLockObject) return AuthorisationToken;
				}

				set
				{
					// An empty token is rejected here; callers must validate before assigning.
					if (string.IsNullOrEmpty(value)) throw new ArgumentException("Auth token set to empty");
					lock (ReLoginLockObject) AuthorisationToken = value;                    // Do update in lock
				}
			}

			public DateTimeOffset SignInTime { get; private set; } = DateTimeOffset.MinValue;

			/// <summary>
			/// Creates the IdsClient object but doesn't login or listen for updates - it requires the caller to do all that
			/// </summary>
			public InternalClient(string programName, string carrierId, string userName)
				: base(GetEndpoint(carrierId))
			{
				ProgramName = programName;
				CarrierId = carrierId;
				UserName = userName;

				// The callback is static and set only by the first client created; later clients
				// reuse it.
				if (IdsClient.GetAuthTokenCallback == null)								// At this point we know which remote end expects. Note encryption is not endpoint dependent but keep here
					IdsClient.GetAuthTokenCallback = s => s.ToTimeLimitedToken(ENCRYPTION_TIMEOUT_IN_SECONDS);
			}

			public async Task SignOut()
			{
				if (SignedIn)
				{
					try
					{
						// Hours, minutes and seconds are the components of the span, so a session
						// of 1 day 2 hours reports 2 hours.
						TimeSpan Diff = DateTimeOffset.UtcNow - SignInTime;

						await RequestSignOut(new SignOut { Hours = (uint)Diff.Hours, Minutes = (byte)Diff.Minutes, Seconds = (byte)Diff.Seconds }).ConfigureAwait(false);
					}
					finally
					{
						// Cleared even when the request throws, so a second SignOut never sends
						// again.
						SignedIn = false;
					}
				}
			}

			/// <summary>
			/// Logs in for the 1st time. Re-login automatically.
			/// </summary>
			public async Task<AZURE_CONNECTION_STATUS> LogIn(string password, bool isDriver = false)
			{
				// Carrier names with a "Test" prefix or suffix ask the server for debug handling
				// via the "t" flag.
				bool IsDebug = CarrierId.IsDebug();                         // If this carrier should only connect to the debug server...

				string TicksNow = DateTime.UtcNow.Ticks.ToString();

				// Tickets are time limited encodings - they can only be decoded within a certain amount of time
				string Result
					= await (isDriver ? (Func<string, string, string, string, string, string, string, string, Task<string>>)RequestLoginAsDriver : RequestLogin)(ProgramName,
														CarrierId.ToTimeLimitedToken(),
														UserName.ToTimeLimitedToken(),
														password.ToTimeLimitedToken(),
														DateTimeOffset.Now.Offset.Hours.ToString(),
														isDriver ? "Driver" : "User",
														IsDebug ? "t" : "f",
														TicksNow.ToTimeLimitedToken());

				// TIME_ERROR from the server, or a reply whose token fails to decode, both mean
				// the clocks disagree.
				if (Result != TIME_ERROR)
				{
					if (Result.IsNotNullOrWhiteSpace())
					{
						(string Value, bool Ok) = Result.FromTimeLimitedToken();
						if (Ok)
						{
							if (Value.IsNotNullOrWhiteSpace())
							{
								// This assignment is the point where the first read starts the
								// daily re-login timer.
								AuthToken = Value;                                  // Create timer & save the auth
								SignInTime = DateTimeOffset.UtcNow;
								SignedIn = true;
								// The static flag reflects the most recent successful login on any
								// client.
								Azure.DebugServer = IsDebug;
								return AZURE_CONNECTION_STATUS.OK;
							}
						}
						else return AZURE_CONNECTION_STATUS.TIME_ERROR;
					}
				}
				else return AZURE_CONNECTION_STATUS.TIME_ERROR;

				// An empty reply or an empty decoded token ends here as ERROR.
				return AZURE_CONNECTION_STATUS.ERROR;
			}

			/// <summary>
			/// Cancel the listen loop [because we are closing, trip ended, driver logged out etc]
			/// No events listened for will now be received.
			/// </summary>
			public void CancelListenTripUpdate()
			{
				// Captured locally so a concurrent change to the field cannot null it between the
				// check and the cancel.
				var T = CancellationTokenSource;
				if (T != null)
				{
					try
					{
						T.Cancel();
						CancellationTokenSource = null;
					} catch { }
					
					T.Cancel();
				}
			}

			/// <summary>
			/// This runs a loop - under no circumstances do call this method directly - ip
			/// [The type of connection will determine whether Hour, Sun, etc events are returned - in practice only complete updates are asked for]
			/// </summary>
			public System.Threading.CancellationTokenSource ListenTripUpdate(string connectionType, string userName, string timeToLiveHours, Action<System.Collections.Generic.List<TripUpdateMessage>> response)
			{
				// When listeners are disabled no token source is stored, so CancelListenTripUpdate
				// does nothing.
				if (!AzureRemoteService.Azure.NoListeners)													// Supports testing and possibly other situation
					return CancellationTokenSource = ListenTripUpdate(EndPoint, AuthToken, connectionType, userName, timeToLiveHours, response);
				return null;
			}
		}
	}
}

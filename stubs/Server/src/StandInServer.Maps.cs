// Stand-in server, maps area: the actions of the route, map and server-time screens, answered from what the carrier keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Protocol.Data;

namespace Server
{
	public partial class StandInServer
	{
		private static bool SeedMaps(Carrier c, string[] w)
		{
			return false;
		}

		private (int, string)? AnswerMaps(Session s, string action, string body)
		{
			switch (action)
			{
			}
			return null;
		}
	}
}

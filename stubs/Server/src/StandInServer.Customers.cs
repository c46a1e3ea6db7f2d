// Stand-in server, customers area: the actions of the customers screens, answered from what the carrier keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Protocol.Data;

namespace Server
{
	public partial class StandInServer
	{
		private static bool SeedCustomers(Carrier c, string[] w)
		{
			return false;
		}

		private (int, string)? AnswerCustomers(Session s, string action, string body)
		{
			switch (action)
			{
			}
			return null;
		}
	}
}

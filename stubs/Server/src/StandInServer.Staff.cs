// Stand-in server, staff area: the actions of the staff screens, answered from what the carrier keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Protocol.Data;

namespace Server
{
	public partial class StandInServer
	{
		private static bool SeedStaff(Carrier c, string[] w)
		{
			return false;
		}

		private (int, string)? AnswerStaff(Session s, string action, string body)
		{
			switch (action)
			{
			}
			return null;
		}
	}
}

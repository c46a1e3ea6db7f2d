/*
 * Holds a list of strings under the backup list type and adds no members.
 */
namespace Protocol.Data
{
    public class BackupList : System.Collections.Generic.List<string>
    {
		public BackupList()
		{
		}
    }
}

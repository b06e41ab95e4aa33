/*
 * Pairs a user's id, stored as a long, with a user name.
 */
using System.Web;

public class UserInfo
{
    public long UserID { get; set; }
    public string UserName { get; set; }
}

/*
 * Holds one user row: the numeric key, the login name and the stored password string.
 */
using System.Web;

namespace TestProject.Models
{
    public class UserModel
    {
        public int ID { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
    }
}

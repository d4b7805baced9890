using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Web.Configuration;
using TestProject.Models;

namespace TestProject
{
    public class UserRepository
    {
        SqlConnection connection;

        public UserRepository()
        {
            connection = new SqlConnection();
            connection.ConnectionString = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString;
        }

        public void AddUser(string userID, string password)
        {
            SqlCommand cmdInsert = new SqlCommand();
            cmdInsert.Connection = this.connection;
            cmdInsert.CommandText = "WriteUser";
            cmdInsert.CommandType = CommandType.StoredProcedure;
            cmdInsert.Parameters.AddWithValue("@UserID", userID);
            cmdInsert.Parameters.AddWithValue("@Password", password);
            connection.Open();
            cmdInsert.ExecuteNonQuery();
            connection.Close();
        }

        public UserModel GetUser(string userID)
        {
            UserModel user = new UserModel();
            SqlCommand cmdReadUser = new SqlCommand();
            cmdReadUser.Connection = this.connection;
            cmdReadUser.CommandText = "SELECT * FROM dbo.[User] WHERE UserID = @UserID";
            cmdReadUser.CommandType = CommandType.Text;
            cmdReadUser.Parameters.AddWithValue("@UserID", userID);
            connection.Open();
            IDataReader reader = cmdReadUser.ExecuteReader();
            if (reader.Read())
            {
                user.ID = reader.GetInt32(0);
                user.UserID = reader.GetString(1);
                user.Password = reader.GetString(2);
            }
            connection.Close();


            return user;
        }

        public void UpdateUser(int id, string userID, string password)
        {
            SqlCommand cmdUpdate = new SqlCommand();
            cmdUpdate.Connection = this.connection;
            cmdUpdate.CommandText = "UpdateUser";
            cmdUpdate.CommandType = CommandType.StoredProcedure;
            cmdUpdate.Parameters.AddWithValue("@UserID", userID);
            cmdUpdate.Parameters.AddWithValue("@Password", password);
            cmdUpdate.Parameters.AddWithValue("@ID", id);
            connection.Open();
            cmdUpdate.ExecuteNonQuery();
            connection.Close();
        }
        #region Forms&Auth
        public bool IsValidUser(string userID, string password)
        {
            bool isValid = false;
            connection.Open();
            SqlCommand cmdSelect = new SqlCommand();
            cmdSelect.Connection = this.connection;
            cmdSelect.CommandText = "SELECT * FROM dbo.[User] WHERE UserID = @UserID AND Password = @Password";
            cmdSelect.CommandType = CommandType.Text;
            cmdSelect.Parameters.AddWithValue("@UserID", userID);
            cmdSelect.Parameters.AddWithValue("@Password", password);
            SqlDataReader reader = cmdSelect.ExecuteReader();
            if (reader.Read())
            {
                isValid = true;
            }
            reader.Close();
            connection.Close();

            return isValid;
        }
        #endregion
    }
}

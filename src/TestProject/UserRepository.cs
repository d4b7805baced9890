/*
 * Stores and checks user accounts in SQL Server through one connection, built from the
 * ConnectionString entry in web config. Every method opens that shared connection, runs one
 * command and closes it in a finally block, so calls on one instance must run one at a time.
 * Passwords are written only through HashPassword, from AddUser and UpdateUser, and IsValidUser
 * checks them with VerifyPassword against the stored salt:hash string. GetUser reads columns by
 * position, so it depends on the User table's first three columns being ID, UserID and Password.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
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
            // A missing ConnectionString entry makes the indexer return null, so the constructor
            // throws.
            connection.ConnectionString = System.Web.Configuration.WebConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString;
        }

        public void AddUser(string userID, string password)
        {
            SqlCommand cmdInsert = new SqlCommand();
            cmdInsert.Connection = this.connection;
            cmdInsert.CommandText = "WriteUser";
            cmdInsert.CommandType = CommandType.StoredProcedure;
            cmdInsert.Parameters.AddWithValue("@UserID", userID);
            // The WriteUser procedure receives only the salted hash, never the typed password.
            cmdInsert.Parameters.AddWithValue("@Password", HashPassword(password));
            connection.Open();
            try { cmdInsert.ExecuteNonQuery(); }
            finally { connection.Close(); }
        }

        public UserModel GetUser(string userID)
        {
            // The model is created up front, so an unknown UserID returns an empty model with ID 0
            // and null strings rather than null.
            UserModel user = new UserModel();
            SqlCommand cmdReadUser = new SqlCommand();
            cmdReadUser.Connection = this.connection;
            cmdReadUser.CommandText = "SELECT * FROM dbo.[User] WHERE UserID = @UserID";
            cmdReadUser.CommandType = CommandType.Text;
            cmdReadUser.Parameters.AddWithValue("@UserID", userID);
            connection.Open();
            try
            {
                IDataReader reader = cmdReadUser.ExecuteReader();
                // Only the first matching row is used.
                if (reader.Read())
                {
                    user.ID = reader.GetInt32(0);
                    user.UserID = reader.GetString(1);
                    user.Password = reader.GetString(2);
                }
            }
            finally { connection.Close(); }


            return user;
        }

        public void UpdateUser(int id, string userID, string password)
        {
            SqlCommand cmdUpdate = new SqlCommand();
            cmdUpdate.Connection = this.connection;
            cmdUpdate.CommandText = "UpdateUser";
            cmdUpdate.CommandType = CommandType.StoredProcedure;
            cmdUpdate.Parameters.AddWithValue("@UserID", userID);
            // An empty password keeps the one stored (the page doesn't show it back).
            cmdUpdate.Parameters.AddWithValue("@Password", password == "" ? (object)DBNull.Value : HashPassword(password));
            // The row is chosen by @ID, so the same call can also change the UserID.
            cmdUpdate.Parameters.AddWithValue("@ID", id);
            connection.Open();
            try { cmdUpdate.ExecuteNonQuery(); }
            finally { connection.Close(); }
        }
        #region Forms&Auth
        public bool IsValidUser(string userID, string password)
        {
            bool isValid = false;
            // The connection is opened before the try, so if Open throws there is nothing left to
            // close.
            connection.Open();
            SqlCommand cmdSelect = new SqlCommand();
            cmdSelect.Connection = this.connection;
            cmdSelect.CommandText = "SELECT Password FROM dbo.[User] WHERE UserID = @UserID";
            cmdSelect.CommandType = CommandType.Text;
            cmdSelect.Parameters.AddWithValue("@UserID", userID);
            try
            {
                SqlDataReader reader = cmdSelect.ExecuteReader();
                // Every row with this UserID is checked, and one matching hash is enough to pass.
                // With no rows, isValid stays false.
                while (reader.Read())
                {
                    isValid |= VerifyPassword(password, reader.GetString(0));
                }
                reader.Close();
            }
            finally { connection.Close(); }

            return isValid;
        }

        // Passwords are kept as "salt:hash", PBKDF2 (HMAC-SHA256) over a random salt, both in Base64.
        static string HashPassword(string password)
        {
            // Each call makes a new random 16-byte salt, so hashing the same password twice gives
            // different strings. The 16-byte salt and 32-byte hash encode to 24 and 44 Base64
            // characters, 69 characters with the colon.
            using (var kdf = new Rfc2898DeriveBytes(password, 16, 100000, HashAlgorithmName.SHA256))
                return Convert.ToBase64String(kdf.Salt) + ":" + Convert.ToBase64String(kdf.GetBytes(32));
        }

        static bool VerifyPassword(string password, string stored)
        {
            string[] parts = stored.Split(':');
            // A stored value without exactly one colon counts as a mismatch instead of being
            // parsed.
            if (parts.Length != 2) return false;
            byte[] expected = Convert.FromBase64String(parts[1]);
            byte[] actual;
            // Uses the stored salt, the same 100000 iterations and SHA-256, and derives as many
            // bytes as were stored, so the right password reproduces the stored hash exactly.
            using (var kdf = new Rfc2898DeriveBytes(password, Convert.FromBase64String(parts[0]), 100000, HashAlgorithmName.SHA256))
                actual = kdf.GetBytes(expected.Length);
            int diff = 0;
            // Every byte is compared even after a difference is found, so the time taken doesn't
            // depend on where the first mismatch is.
            for (int i = 0; i < expected.Length; i++) diff |= expected[i] ^ actual[i];
            return diff == 0;
        }
        #endregion
    }
}

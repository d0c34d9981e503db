// Stand-in for the Firebase Authentication SDK (Firebase.Auth): email sign-in accepts any address
// with a password and hands back a user for that address.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Firebase.Auth
{
    public sealed class FirebaseAuth
    {
        FirebaseAuth() { }

        public static FirebaseAuth DefaultInstance { get; } = new FirebaseAuth();

        public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password) => Task.Run(() =>
        {
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
                throw new ArgumentException("An email address and a password are required.");
            return new FirebaseUser(email.Trim());
        });
    }

    public sealed class FirebaseUser
    {
        internal FirebaseUser(string email)
        {
            Email = email;
            // The same address always gives the same 28-character id, whatever its letter case.
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(email.ToLowerInvariant()));
            UserId = Convert.ToHexString(hash).Substring(0, 28).ToLowerInvariant();
        }

        public string Email { get; }

        public string UserId { get; }
    }
}

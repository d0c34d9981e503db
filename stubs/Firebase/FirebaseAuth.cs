// Stand-in for the Firebase Authentication SDK (Firebase.Auth): email sign-in accepts any address
// with a password and hands back a user for that address.
using System;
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
        }

        public string Email { get; }
    }
}

// Stand-in for the Firebase Unity editor extensions (Firebase.Unity.Editor): settings the editor
// keeps on the app. The stand-in stores them on the app; its data location is FirebaseApp.StandInFolder.
using System;

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string databaseUrl) => Keep(app, "DatabaseUrl", databaseUrl);

        public static void SetEditorP12FileName(this FirebaseApp app, string p12FileName) => Keep(app, "P12FileName", p12FileName);

        public static void SetEditorServiceAccountEmail(this FirebaseApp app, string email) => Keep(app, "ServiceAccountEmail", email);

        public static void SetEditorP12Password(this FirebaseApp app, string password) => Keep(app, "P12Password", password);

        static void Keep(FirebaseApp app, string name, string value)
        {
            if (app == null) throw new ArgumentNullException(nameof(app));
            app.SetSetting(name, value);
        }
    }
}

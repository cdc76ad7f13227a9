/*
 * Stores and reads per-device records in Cloud Firestore, using the device id as the document id.
 * One collection holds whether a service is running and another holds a Firebase Cloud Messaging
 * token. Every public method first calls SetupFirestore, which builds the shared FirestoreDb
 * client once from a JSON credentials file shipped in the app package.
 */
using Google.Cloud.Firestore;
using System;
using System.Collections.Generic;
using System.Runtime.Intrinsics.Arm;
using System.Threading.Tasks;

namespace BeSafePlus.Services
{
    public class FirestoreService
    {
        private FirestoreDb db;

        private async Task SetupFirestore()
        {
            // The client is built on the first call and then reused; if reading the file or
            // building fails, db stays null and the next call tries again.
            if (db == null)
            {
                // Read the JSON file as a string from Resources/Raw
                using var admin_sdk_string_reader = new StreamReader(await FileSystem.OpenAppPackageFileAsync("admin-sdk.json"));
                var jsonContent = admin_sdk_string_reader.ReadToEnd();

                // Initialize FirestoreDb with JSON credentials string
                db = new FirestoreDbBuilder
                {
                    ProjectId = "your-firebase-project-id",
                    JsonCredentials = jsonContent
                }.Build();
            }

        }

        public async Task InsertServiceStatus(string deviceId, bool serviceRunning)
        {
            await SetupFirestore();

            var data = new Dictionary<string, object>
            {
                {  "serviceRunning",  serviceRunning },
                {  "timestamp", Timestamp.FromDateTime(DateTime.UtcNow)}
            };

            DocumentReference doc = db.Collection("ServiceStatus").Document(deviceId);

            // SetAsync replaces the whole document, so only the latest flag and its UTC timestamp
            // are kept per device.
            await doc.SetAsync(data);
        }

        public async Task<bool> GetServiceStatus(string deviceId)
        {
            await SetupFirestore();

            DocumentReference doc = db.Collection("ServiceStatus").Document(deviceId);
            DocumentSnapshot snapshot = await doc.GetSnapshotAsync();

            if (snapshot.Exists)
            {
                Dictionary<string, object> data = snapshot.ToDictionary();
                // A missing document or a missing field reads as false.
                return data.ContainsKey("serviceRunning") && (bool)data["serviceRunning"];
            }

            return false;
        }

        public async Task InsertFCMToken(string deviceId, string token)
        {
            await SetupFirestore();

            var data = new Dictionary<string, object>
            {
                {  "fcmToken",  token},
                {  "timestamp", Timestamp.FromDateTime(DateTime.UtcNow)}
            };

            DocumentReference doc = db.Collection("FCMTokens").Document(deviceId);

            // Writing works as in InsertServiceStatus: the document is replaced, keeping one token
            // per device.
            await doc.SetAsync(data);
        }

        public async Task<string?> GetFCMToken(string deviceId)
        {
            await SetupFirestore();

            DocumentReference doc = db.Collection("FCMTokens").Document(deviceId);
            DocumentSnapshot snapshot = await doc.GetSnapshotAsync();

            if (snapshot.Exists)
            {
                Dictionary<string, object> data = snapshot.ToDictionary();
                // Returns null for a missing document or a missing field; the stored timestamp is
                // not read back.
                return data.ContainsKey("fcmToken") ? (string)data["fcmToken"] : null;
            }

            return null;
        }
    }
}

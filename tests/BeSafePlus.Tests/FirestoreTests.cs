/*
 * Checks that the app's FirestoreService, resolved from the running app's services, has no service
 * status and no FCM token for a new device id, and then reads back the values inserted for it.
 */
using BeSafePlus.Services;
using Microsoft.Extensions.DependencyInjection;

namespace BeSafePlus.Tests;

public class FirestoreTests : PhoneTest
{
    [Fact]
    public void FirestoreServiceStoresAndReadsTheServiceStatusAndTheFcmToken()
    {
        var firestore = IPlatformApplication.Current!.Services.GetRequiredService<FirestoreService>();
        // A new Guid on each run keeps the key apart from anything stored under earlier ids, so
        // the first reads should find nothing.
        var device = Guid.NewGuid().ToString();
        Assert.False(firestore.GetServiceStatus(device).Result);
        Assert.Null(firestore.GetFCMToken(device).Result);

        firestore.InsertServiceStatus(device, true).Wait();
        firestore.InsertFCMToken(device, "fcm-token").Wait();

        Assert.True(firestore.GetServiceStatus(device).Result);
        Assert.Equal("fcm-token", firestore.GetFCMToken(device).Result);
    }
}

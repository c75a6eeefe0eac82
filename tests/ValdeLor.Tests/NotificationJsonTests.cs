/*
 * Checks that the source-generated JSON metadata in NotificationJsonContext writes a notification
 * request with camelCase names and numeric enums, and leaves out members that were never set. It
 * also checks that geofence, image and iOS option objects come back equal after a serialize and
 * deserialize pass, and that a null request is written as null. Each test goes through a
 * JsonTypeInfo taken from NotificationJsonContext.Default, so no reflection-based serializer
 * options are involved.
 */
using System.Text.Json;
using Plugin.LocalNotification;
using Plugin.LocalNotification.iOSOption;
using Plugin.LocalNotification.Json;
using Xunit;

namespace ValdeLor.Tests;

public class NotificationJsonTests
{
    [Fact]
    public void RequestSerializesToCamelCaseWithoutNulls()
    {
        // Only some members are set here, so the absence checks below can show that unset values
        // are dropped.
        var request = new NotificationRequest
        {
            Title = "Alert",
            Subtitle = "Zone",
            Description = "Entered home",
            NotificationId = 42,
            BadgeNumber = 3,
            CategoryType = NotificationCategoryType.Alarm,
            Image = new NotificationImage { FilePath = "map.png" },
            Geofence = new NotificationRequestGeofence { Center = new() { Latitude = -33.5, Longitude = 151.25 }, RadiusInMeters = 250 },
            iOS = new iOSOptions { Priority = iOSPriority.Critical, SummaryArgument = "s" },
        };

        using JsonDocument doc = JsonDocument.Parse(JsonSerializer.Serialize(request, NotificationJsonContext.Default.NotificationRequest));
        // Parsing the output into a JsonDocument lets the test check property names and JSON value
        // kinds as they were written, apart from how the types read them back.
        JsonElement root = doc.RootElement;

        Assert.Equal("Alert", root.GetProperty("title").GetString());
        Assert.Equal("Zone", root.GetProperty("subtitle").GetString());
        Assert.Equal("Entered home", root.GetProperty("description").GetString());
        Assert.Equal(42, root.GetProperty("notificationId").GetInt32());
        Assert.Equal(3, root.GetProperty("badgeNumber").GetInt32());
        // Comparing with the enum cast to int means the enum must be written as its number, not as
        // its name.
        Assert.Equal((int)NotificationCategoryType.Alarm, root.GetProperty("categoryType").GetInt32());
        Assert.Equal("map.png", root.GetProperty("image").GetProperty("filePath").GetString());
        // hasValue is never assigned above, yet it must be written as true once FilePath is set;
        // isGeofence below works the same way for the geofence.
        Assert.True(root.GetProperty("image").GetProperty("hasValue").GetBoolean());
        Assert.Equal(-33.5, root.GetProperty("geofence").GetProperty("center").GetProperty("latitude").GetDouble());
        Assert.Equal(250, root.GetProperty("geofence").GetProperty("radiusInMeters").GetDouble());
        Assert.True(root.GetProperty("geofence").GetProperty("isGeofence").GetBoolean());
        Assert.Equal((int)iOSPriority.Critical, root.GetProperty("iOS").GetProperty("priority").GetInt32());
        // TryGetProperty returning false shows that null members are skipped entirely rather than
        // written as null, including resourceName nested inside image.
        Assert.False(root.TryGetProperty("group", out _));
        Assert.False(root.TryGetProperty("sound", out _));
        Assert.False(root.TryGetProperty("android", out _));
        Assert.False(root.GetProperty("image").TryGetProperty("resourceName", out _));
    }

    [Fact]
    public void GeofenceImageAndIOSOptionsRoundTrip()
    {
        var geofence = new NotificationRequestGeofence
        {
            NotifyOn = NotificationRequestGeofence.GeofenceNotifyOn.OnExit,
            Center = new() { Latitude = 51.5, Longitude = -0.125 },
            RadiusInMeters = 1000,
        };
        // The same type info is used in both directions, so this is a full round trip through the
        // generated metadata.
        NotificationRequestGeofence geofenceBack = JsonSerializer.Deserialize(JsonSerializer.Serialize(geofence, NotificationJsonContext.Default.NotificationRequestGeofence), NotificationJsonContext.Default.NotificationRequestGeofence)!;
        Assert.Equal(geofence.NotifyOn, geofenceBack.NotifyOn);
        Assert.Equal(geofence.Center.Latitude, geofenceBack.Center.Latitude);
        Assert.Equal(geofence.Center.Longitude, geofenceBack.Center.Longitude);
        Assert.Equal(geofence.RadiusInMeters, geofenceBack.RadiusInMeters);
        // IsGeofence is never set on the source object, but it must be true on the object that was
        // read back.
        Assert.True(geofenceBack.IsGeofence);

        var image = new NotificationImage { Binary = [1, 2, 255], ResourceName = "icon" };
        // GetTypeInfo(typeof(...)) returns an untyped JsonTypeInfo, so the deserialized result
        // comes back as object and has to be cast.
        var imageInfo = NotificationJsonContext.Default.GetTypeInfo(typeof(NotificationImage))!;
        var imageBack = (NotificationImage)JsonSerializer.Deserialize(JsonSerializer.Serialize(image, imageInfo), imageInfo)!;
        // The byte 255 checks that a full-range byte survives, since byte arrays travel as base64.
        // FilePath was never set and must stay null.
        Assert.Equal(image.Binary, imageBack.Binary);
        Assert.Equal("icon", imageBack.ResourceName);
        Assert.Null(imageBack.FilePath);

        // System.Text.Json rejects NaN unless named floating-point literals are allowed, so this
        // round trip passes only if the context permits them.
        var ios = new iOSOptions { HideForegroundAlert = true, PresentAsBanner = false, Priority = iOSPriority.TimeSensitive, RelevanceScore = double.NaN, SummaryArgument = "sum", SummaryArgumentCount = 7 };
        iOSOptions iosBack = JsonSerializer.Deserialize(JsonSerializer.Serialize(ios, NotificationJsonContext.Default.iOSOptions), NotificationJsonContext.Default.iOSOptions)!;
        Assert.True(iosBack.HideForegroundAlert);
        Assert.False(iosBack.PresentAsBanner);
        Assert.Equal(iOSPriority.TimeSensitive, iosBack.Priority);
        // NaN never equals itself, so the check uses double.IsNaN rather than an equality test.
        Assert.True(double.IsNaN(iosBack.RelevanceScore));
        Assert.Equal("sum", iosBack.SummaryArgument);
        Assert.Equal(7, iosBack.SummaryArgumentCount);
    }

    [Fact]
    public void NullRequestWritesNull()
    {
        // The null-forgiving operator only quiets the nullable mismatch on the type info; the
        // expected output is the JSON literal null.
        Assert.Equal("null", JsonSerializer.Serialize<NotificationRequest?>(null, NotificationJsonContext.Default.NotificationRequest!));
    }
}

/*
 * Serializes a NotificationRequest to JSON by hand and builds System.Text.Json source-generation
 * metadata for the geofence, geofence position, NotifyOn enum and schedule types, all within this
 * partial context class. The request handler writes a fixed sequence of properties and passes each
 * nested value either to a sibling handler method or to JsonSerializer with a type info taken from
 * this context. Each Create_ method first asks whether the options carry a runtime custom
 * converter for its type and uses that if so. Otherwise it builds metadata from a parameterless
 * constructor plus a property initializer. Either way it stamps this context as the originating
 * resolver.
 */
using Plugin.LocalNotification.AndroidOption;
using Plugin.LocalNotification.iOSOption;
using Plugin.LocalNotification.WindowsOption;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Plugin.LocalNotification.Json;

partial class NotificationJsonContext
{
    /// <summary>
    /// Writes the request as one JSON object. BadgeNumber, CategoryType, NotificationId and Silent
    /// are written every time. Each string or nested option is written only when it is non-null, so
    /// a request with no Title produces no "title" key rather than "title": null. Property names
    /// come from the PropName_ members, so changing the wire name means changing those and not this
    /// method.
    /// </summary>
    private void NotificationRequestSerializeHandler(System.Text.Json.Utf8JsonWriter writer, NotificationRequest? value)
    {
        // A null request becomes the JSON literal null. Returning early matters: every later line
        // dereferences value.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WriteNumber(PropName_badgeNumber, value.BadgeNumber);
        // Each nested value needs its property name written first, because the serializer call and
        // the handlers below write only a bare value.
        writer.WritePropertyName(PropName_categoryType);
        // CategoryType goes through the context's NotificationCategoryType type info, so whatever
        // converter that metadata carries decides whether the enum appears as a number or a name.
        JsonSerializer.Serialize(writer, value.CategoryType, this.NotificationCategoryType);
        
        if (value.Description != null)
        {
            writer.WriteString(PropName_description, value.Description);
        }
        
        if (value.Group != null)
        {
            writer.WriteString(PropName_group, value.Group);
        }
        
        if (value.Image != null)
        {
            writer.WritePropertyName(PropName_image);
            // The image and, below, the Android and Windows options are written by direct handler
            // calls. No serializer dispatch is involved, so those handlers must each emit exactly
            // one complete JSON value.
            NotificationImageSerializeHandler(writer, value.Image);
        }
        
        if (value.Android != null)
        {
            writer.WritePropertyName(PropName_android);
            AndroidOptionsSerializeHandler(writer, value.Android);
        }
        
        if (value.iOS != null)
        {
            writer.WritePropertyName(PropName_iOS);
            // iOS options go through JsonSerializer with the iOSOptions type info, unlike the
            // Android and Windows options, which use direct handler calls.
            JsonSerializer.Serialize(writer, value.iOS, this.iOSOptions);
        }
        
        if (value.Windows != null)
        {
            writer.WritePropertyName(PropName_windows);
            WindowsOptionsSerializeHandler(writer, value.Windows);
        }
        
        // NotificationId is a number and is always written, even when it is 0.
        writer.WriteNumber(PropName_notificationId, value.NotificationId);
        
        if (value.ReturningData != null)
        {
            writer.WriteString(PropName_returningData, value.ReturningData);
        }
        
        if (value.Schedule != null)
        {
            writer.WritePropertyName(PropName_schedule);
            // The schedule is written by the same handler that Create_NotificationRequestSchedule
            // registers as its SerializeHandler, so both paths produce identical schedule JSON.
            NotificationRequestScheduleSerializeHandler(writer, value.Schedule);
        }
        
        if (value.Geofence != null)
        {
            writer.WritePropertyName(PropName_geofence);
            // The geofence uses the cached NotificationRequestGeofence type info. That metadata
            // has no SerializeHandler, so the geofence is written by walking the six property
            // entries built in NotificationRequestGeofencePropInit.
            JsonSerializer.Serialize(writer, value.Geofence, this.NotificationRequestGeofence);
        }
        
        // Silent is always written, so a false value still appears explicitly as "silent": false.
        writer.WriteBoolean(PropName_silent, value.Silent);
        
        if (value.Sound != null)
        {
            writer.WriteString(PropName_sound, value.Sound);
        }
        
        if (value.Subtitle != null)
        {
            writer.WriteString(PropName_subtitle, value.Subtitle);
        }
        
        if (value.Title != null)
        {
            writer.WriteString(PropName_title, value.Title);
        }
        
        // Every branch above writes a name followed by exactly one value, which keeps the object
        // balanced when this closes it.
        writer.WriteEndObject();
    }

    /// <summary>
    /// Resolves the geofence type info from Options on first access and reuses the stored field
    /// afterwards. The cast requires the options to return the generic JsonTypeInfo for this exact
    /// type.
    /// </summary>
    public JsonTypeInfo<NotificationRequestGeofence> NotificationRequestGeofence
        => _NotificationRequestGeofence ??= (JsonTypeInfo<NotificationRequestGeofence>)Options.GetTypeInfo(typeof(NotificationRequestGeofence));

    /// <summary>
    /// Builds geofence metadata. If the options register a custom converter for
    /// NotificationRequestGeofence, that converter's type info is used unchanged. Otherwise objects
    /// are created through the parameterless constructor, and properties come from
    /// NotificationRequestGeofencePropInit. SerializeHandler is null here, so there is no fast path
    /// and serialization always goes through the property list.
    /// </summary>
    private JsonTypeInfo<NotificationRequestGeofence> Create_NotificationRequestGeofence(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<NotificationRequestGeofence>(options, out JsonTypeInfo<NotificationRequestGeofence> objectInfo))
        {
            JsonObjectInfoValues<NotificationRequestGeofence> objectInfo0 = new()
            {
                ObjectCreator = () => new NotificationRequestGeofence(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => NotificationRequestGeofencePropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(NotificationRequestGeofence).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = null
            };

            // Setting NumberHandling to null leaves the type-level number handling to the options.
            // Per-property settings, such as the one on RadiusInMeters, still apply.
            objectInfo = JsonMetadataServices.CreateObjectInfo<NotificationRequestGeofence>(options, objectInfo0);
            objectInfo.NumberHandling = null;
        }

        // This is set on both branches, so even a converter-supplied type info is tied to this
        // context.
        objectInfo.OriginatingResolver = this;
        return objectInfo;
    }

    /// <summary>
    /// Builds the six geofence property entries in declaration order. The array size must match the
    /// number of slots filled; a spare slot would be left null.
    /// </summary>
    private static JsonPropertyInfo[] NotificationRequestGeofencePropInit(JsonSerializerOptions options)
    {
        JsonPropertyInfo[] properties = new JsonPropertyInfo[6];

        // NotifyOn is an enum property. Its converter is null, so it resolves through the options,
        // which may fall back to the metadata from Create_GeofenceNotifyOn.
        JsonPropertyInfoValues<NotificationRequestGeofence.GeofenceNotifyOn> info0 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(NotificationRequestGeofence),
            Converter = null,
            Getter = static obj => ((NotificationRequestGeofence)obj).NotifyOn,
            Setter = static (obj, value) => ((NotificationRequestGeofence)obj).NotifyOn = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "NotifyOn",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(NotificationRequestGeofence).GetProperty("NotifyOn", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(NotificationRequestGeofence.GeofenceNotifyOn), global::System.Array.Empty<global::System.Type>(), null),
        };

        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

        JsonPropertyInfoValues<AndroidGeofenceOptions> info1 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(NotificationRequestGeofence),
            Converter = null,
            Getter = static obj => ((NotificationRequestGeofence)obj).Android,
            Setter = static (obj, value) => ((NotificationRequestGeofence)obj).Android = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Android",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(NotificationRequestGeofence).GetProperty("Android", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(AndroidGeofenceOptions), global::System.Array.Empty<global::System.Type>(), null),
        };

        // Android, IOS and Center are marked non-nullable for both get and set. When the options
        // enforce nullable annotations, a null value for these is rejected instead of being
        // written or read.
        properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;

        JsonPropertyInfoValues<iOSGeofenceOptions> info2 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(NotificationRequestGeofence),
            Converter = null,
            Getter = static obj => ((NotificationRequestGeofence)obj).IOS,
            Setter = static (obj, value) => ((NotificationRequestGeofence)obj).IOS = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "IOS",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(NotificationRequestGeofence).GetProperty("IOS", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(iOSGeofenceOptions), global::System.Array.Empty<global::System.Type>(), null),
        };

        properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
        properties[2].IsGetNullable = false;
        properties[2].IsSetNullable = false;

        JsonPropertyInfoValues<NotificationRequestGeofence.Position> info3 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(NotificationRequestGeofence),
            Converter = null,
            Getter = static obj => ((NotificationRequestGeofence)obj).Center,
            Setter = static (obj, value) => ((NotificationRequestGeofence)obj).Center = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Center",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(NotificationRequestGeofence).GetProperty("Center", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(NotificationRequestGeofence.Position), global::System.Array.Empty<global::System.Type>(), null),
        };

        properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
        properties[3].IsGetNullable = false;
        properties[3].IsSetNullable = false;

        // RadiusInMeters accepts named floating-point literals. For example,
        // double.PositiveInfinity is written as the string "Infinity" instead of failing, and
        // "NaN" can be read back as double.NaN.
        JsonPropertyInfoValues<double> info4 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(NotificationRequestGeofence),
            Converter = null,
            Getter = static obj => ((NotificationRequestGeofence)obj).RadiusInMeters,
            Setter = static (obj, value) => ((NotificationRequestGeofence)obj).RadiusInMeters = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            PropertyName = "RadiusInMeters",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(NotificationRequestGeofence).GetProperty("RadiusInMeters", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
        };

        properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);

        // IsGeofence has a getter but no setter. It appears in serialized output, but on
        // deserialization the JSON value is not assigned back to the object.
        JsonPropertyInfoValues<bool> info5 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(NotificationRequestGeofence),
            Converter = null,
            Getter = static obj => ((NotificationRequestGeofence)obj).IsGeofence,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "IsGeofence",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(NotificationRequestGeofence).GetProperty("IsGeofence", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
        };

        properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);

        return properties;
    }

    /// <summary>
    /// The NotifyOn enum gets value metadata built on the library's built-in enum converter, unless
    /// the options supply their own converter for this enum.
    /// </summary>
    private JsonTypeInfo<NotificationRequestGeofence.GeofenceNotifyOn> Create_GeofenceNotifyOn(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<NotificationRequestGeofence.GeofenceNotifyOn>(options, out JsonTypeInfo<NotificationRequestGeofence.GeofenceNotifyOn> jsonTypeInfo))
        {
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<NotificationRequestGeofence.GeofenceNotifyOn>(options, JsonMetadataServices.GetEnumConverter<NotificationRequestGeofence.GeofenceNotifyOn>(options));
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Builds metadata for the nested Position type the same way as for the geofence: it checks for
    /// a custom converter, else uses the parameterless constructor and PositionPropInit with no
    /// fast-path handler.
    /// </summary>
    private JsonTypeInfo<NotificationRequestGeofence.Position> Create_Position(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<NotificationRequestGeofence.Position>(options, out JsonTypeInfo<NotificationRequestGeofence.Position> objectInfo))
        {
            JsonObjectInfoValues<NotificationRequestGeofence.Position> objectInfo0 = new()
            {
                ObjectCreator = () => new NotificationRequestGeofence.Position(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => PositionPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(NotificationRequestGeofence.Position).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = null
            };

            objectInfo = JsonMetadataServices.CreateObjectInfo<NotificationRequestGeofence.Position>(options, objectInfo0);
            objectInfo.NumberHandling = null;
        }

        objectInfo.OriginatingResolver = this;
        return objectInfo;
    }

    /// <summary>
    /// Builds Position's three entries. Latitude and Longitude are read-write doubles;
    /// IsPositionSet is read-only.
    /// </summary>
    private static JsonPropertyInfo[] PositionPropInit(JsonSerializerOptions options)
    {
        JsonPropertyInfo[] properties = new JsonPropertyInfo[3];

        // Latitude and, below, Longitude allow named literals, so a NaN coordinate round-trips as
        // the string "NaN" rather than throwing on write.
        JsonPropertyInfoValues<double> info0 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(NotificationRequestGeofence.Position),
            Converter = null,
            Getter = static obj => ((NotificationRequestGeofence.Position)obj).Latitude,
            Setter = static (obj, value) => ((NotificationRequestGeofence.Position)obj).Latitude = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            PropertyName = "Latitude",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(NotificationRequestGeofence.Position).GetProperty("Latitude", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
        };

        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

        JsonPropertyInfoValues<double> info1 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(NotificationRequestGeofence.Position),
            Converter = null,
            Getter = static obj => ((NotificationRequestGeofence.Position)obj).Longitude,
            Setter = static (obj, value) => ((NotificationRequestGeofence.Position)obj).Longitude = value,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            PropertyName = "Longitude",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(NotificationRequestGeofence.Position).GetProperty("Longitude", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
        };

        properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

        // IsPositionSet has no setter, so it is emitted on write but never assigned from JSON.
        JsonPropertyInfoValues<bool> info2 = new()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(NotificationRequestGeofence.Position),
            Converter = null,
            Getter = static obj => ((NotificationRequestGeofence.Position)obj).IsPositionSet,
            Setter = null,
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "IsPositionSet",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(NotificationRequestGeofence.Position).GetProperty("IsPositionSet", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
        };

        properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

        return properties;
    }

    /// <summary>
    /// Schedule metadata differs from the geofence and position metadata because it registers
    /// NotificationRequestScheduleSerializeHandler as SerializeHandler. The serializer can then use
    /// that hand-written writer as a fast path, while reads still use
    /// NotificationRequestSchedulePropInit and the parameterless constructor.
    /// </summary>
    private JsonTypeInfo<NotificationRequestSchedule> Create_NotificationRequestSchedule(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<NotificationRequestSchedule>(options, out JsonTypeInfo<NotificationRequestSchedule> objectInfo))
        {
            JsonObjectInfoValues<NotificationRequestSchedule> objectInfo0 = new()
            {
                ObjectCreator = () => new NotificationRequestSchedule(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => NotificationRequestSchedulePropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = () => typeof(NotificationRequestSchedule).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = NotificationRequestScheduleSerializeHandler
            };

            // As with the other object types, the type's NumberHandling is cleared so the options
            // decide it.
            objectInfo = JsonMetadataServices.CreateObjectInfo<NotificationRequestSchedule>(options, objectInfo0);
            objectInfo.NumberHandling = null;
        }

        // The resolver is set after both branches so that converter-supplied and generated
        // metadata alike report this context as their source.
        objectInfo.OriginatingResolver = this;
        return objectInfo;
    }
}

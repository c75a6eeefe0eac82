using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

#nullable disable annotations // Context includes intentionally nullable properties/types.
#pragma warning disable CS0618 // Suppress warnings about obsolete properties, they still need to be included for consistency.

namespace Plugin.LocalNotification.Json
{
    internal partial class NotificationJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private JsonTypeInfo<global::Plugin.LocalNotification.AndroidOption.AndroidLaunch> Create_AndroidLaunch(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Plugin.LocalNotification.AndroidOption.AndroidLaunch>(options, out JsonTypeInfo<global::Plugin.LocalNotification.AndroidOption.AndroidLaunch> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::Plugin.LocalNotification.AndroidOption.AndroidLaunch>
                {
                    ObjectCreator = static () => new global::Plugin.LocalNotification.AndroidOption.AndroidLaunch(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => AndroidLaunchPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Plugin.LocalNotification.AndroidOption.AndroidLaunch).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = AndroidLaunchSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] AndroidLaunchPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[1];
            var info0 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Plugin.LocalNotification.AndroidOption.AndroidLaunch),
                Converter = null,
                Getter = static obj => ((global::Plugin.LocalNotification.AndroidOption.AndroidLaunch)obj).InHighPriority,
                Setter = static (obj, value) => ((global::Plugin.LocalNotification.AndroidOption.AndroidLaunch)obj).InHighPriority = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "InHighPriority",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Plugin.LocalNotification.AndroidOption.AndroidLaunch).GetProperty("InHighPriority", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, typeof(bool), Array.Empty<global::System.Type>(), null)
            };

            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

            return properties;
        }

        private void AndroidLaunchSerializeHandler(Utf8JsonWriter writer, global::Plugin.LocalNotification.AndroidOption.AndroidLaunch value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteBoolean(PropName_inHighPriority, value.InHighPriority);

            writer.WriteEndObject();
        }

        private JsonTypeInfo<global::Plugin.LocalNotification.AndroidOption.AndroidOptions> Create_AndroidOptions(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Plugin.LocalNotification.AndroidOption.AndroidOptions>(options, out JsonTypeInfo<global::Plugin.LocalNotification.AndroidOption.AndroidOptions> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::Plugin.LocalNotification.AndroidOption.AndroidOptions>
                {
                    ObjectCreator = static () => new global::Plugin.LocalNotification.AndroidOption.AndroidOptions(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => AndroidOptionsPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Plugin.LocalNotification.AndroidOption.AndroidOptions).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = AndroidOptionsSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private readonly static JsonSerializerOptions s_defaultOptions = new()
        {
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        public static NotificationJsonContext Default { get; } = new NotificationJsonContext(new JsonSerializerOptions(s_defaultOptions));

        protected override JsonSerializerOptions GeneratedSerializerOptions { get; } = s_defaultOptions;

        public NotificationJsonContext() : base(null)
        {
        }

        public NotificationJsonContext(JsonSerializerOptions options) : base(options)
        {
        }

        private JsonTypeInfo<global::Plugin.LocalNotification.NotificationRequest> _NotificationRequest;
        private JsonTypeInfo<global::Plugin.LocalNotification.NotificationRequestGeofence> _NotificationRequestGeofence;
        private JsonTypeInfo<global::Plugin.LocalNotification.iOSOption.iOSOptions> _iOSOptions;
        private JsonTypeInfo<global::Plugin.LocalNotification.NotificationCategoryType> _NotificationCategoryType;
        private JsonTypeInfo<global::Plugin.LocalNotification.NotificationRepeat> _NotificationRepeat;

        private static readonly JsonEncodedText PropName_android = JsonEncodedText.Encode("android");
        private static readonly JsonEncodedText PropName_badgeNumber = JsonEncodedText.Encode("badgeNumber");
        private static readonly JsonEncodedText PropName_binary = JsonEncodedText.Encode("binary");
        private static readonly JsonEncodedText PropName_categoryType = JsonEncodedText.Encode("categoryType");
        private static readonly JsonEncodedText PropName_description = JsonEncodedText.Encode("description");
        private static readonly JsonEncodedText PropName_filePath = JsonEncodedText.Encode("filePath");
        private static readonly JsonEncodedText PropName_geofence = JsonEncodedText.Encode("geofence");
        private static readonly JsonEncodedText PropName_group = JsonEncodedText.Encode("group");
        private static readonly JsonEncodedText PropName_hasValue = JsonEncodedText.Encode("hasValue");
        private static readonly JsonEncodedText PropName_image = JsonEncodedText.Encode("image");
        private static readonly JsonEncodedText PropName_inHighPriority = JsonEncodedText.Encode("inHighPriority");
        private static readonly JsonEncodedText PropName_iOS = JsonEncodedText.Encode("iOS");
        private static readonly JsonEncodedText PropName_notificationId = JsonEncodedText.Encode("notificationId");
        private static readonly JsonEncodedText PropName_resourceName = JsonEncodedText.Encode("resourceName");
        private static readonly JsonEncodedText PropName_returningData = JsonEncodedText.Encode("returningData");
        private static readonly JsonEncodedText PropName_schedule = JsonEncodedText.Encode("schedule");
        private static readonly JsonEncodedText PropName_silent = JsonEncodedText.Encode("silent");
        private static readonly JsonEncodedText PropName_sound = JsonEncodedText.Encode("sound");
        private static readonly JsonEncodedText PropName_subtitle = JsonEncodedText.Encode("subtitle");
        private static readonly JsonEncodedText PropName_title = JsonEncodedText.Encode("title");
        private static readonly JsonEncodedText PropName_windows = JsonEncodedText.Encode("windows");

        public override JsonTypeInfo GetTypeInfo(Type type)
        {
            Options.TryGetTypeInfo(type, out JsonTypeInfo typeInfo);
            return typeInfo;
        }

        JsonTypeInfo IJsonTypeInfoResolver.GetTypeInfo(Type type, JsonSerializerOptions options)
        {
            if (type == typeof(global::Plugin.LocalNotification.AndroidOption.AndroidLaunch))
            {
                return Create_AndroidLaunch(options);
            }
            if (type == typeof(global::Plugin.LocalNotification.AndroidOption.AndroidOptions))
            {
                return Create_AndroidOptions(options);
            }
            if (type == typeof(global::Plugin.LocalNotification.AndroidOption.AndroidGeofenceOptions))
            {
                return Create_AndroidGeofenceOptions(options);
            }
            if (type == typeof(global::Plugin.LocalNotification.iOSOption.iOSOptions))
            {
                return Create_iOSOptions(options);
            }
            if (type == typeof(global::Plugin.LocalNotification.iOSOption.iOSPriority))
            {
                return Create_iOSPriority(options);
            }
            if (type == typeof(global::Plugin.LocalNotification.iOSOption.iOSGeofenceOptions))
            {
                return Create_iOSGeofenceOptions(options);
            }
            if (type == typeof(global::Plugin.LocalNotification.NotificationCategoryType))
            {
                return Create_NotificationCategoryType(options);
            }
            if (type == typeof(global::Plugin.LocalNotification.NotificationImage))
            {
                return Create_NotificationImage(options);
            }
            if (type == typeof(global::Plugin.LocalNotification.NotificationRepeat))
            {
                return Create_NotificationRepeat(options);
            }
            if (type == typeof(global::Plugin.LocalNotification.NotificationRequest))
            {
                return Create_NotificationRequest(options);
            }
            if (type == typeof(global::Plugin.LocalNotification.NotificationRequestGeofence))
            {
                return Create_NotificationRequestGeofence(options);
            }
            if (type == typeof(global::Plugin.LocalNotification.NotificationRequestGeofence.GeofenceNotifyOn))
            {
                return Create_GeofenceNotifyOn(options);
            }
            if (type == typeof(global::Plugin.LocalNotification.NotificationRequestGeofence.Position))
            {
                return Create_Position(options);
            }
            if (type == typeof(global::Plugin.LocalNotification.NotificationRequestSchedule))
            {
                return Create_NotificationRequestSchedule(options);
            }
            if (type == typeof(bool))
            {
                return Create_Value(options, JsonMetadataServices.BooleanConverter);
            }
            if (type == typeof(double))
            {
                return Create_Value(options, JsonMetadataServices.DoubleConverter);
            }
            if (type == typeof(int))
            {
                return Create_Value(options, JsonMetadataServices.Int32Converter);
            }
            if (type == typeof(string))
            {
                return Create_Value(options, JsonMetadataServices.StringConverter);
            }
            if (type == typeof(byte[]))
            {
                return Create_Value(options, JsonMetadataServices.ByteArrayConverter);
            }
            return null;
        }

        private JsonTypeInfo<T> Create_Value<T>(JsonSerializerOptions options, JsonConverter<T> converter)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<T>(options, out JsonTypeInfo<T> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<T>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(JsonSerializerOptions options, out JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            foreach (JsonConverter converter in options.Converters)
            {
                if (converter != null && converter.CanConvert(typeof(TJsonMetadataType)))
                {
                    JsonConverter runtimeConverter = converter is JsonConverterFactory factory ? factory.CreateConverter(typeof(TJsonMetadataType), options) : converter;
                    jsonTypeInfo = JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, runtimeConverter);
                    return true;
                }
            }
            jsonTypeInfo = null;
            return false;
        }

        public JsonTypeInfo<global::Plugin.LocalNotification.NotificationRequest> NotificationRequest
            => _NotificationRequest ??= (JsonTypeInfo<global::Plugin.LocalNotification.NotificationRequest>)Options.GetTypeInfo(typeof(global::Plugin.LocalNotification.NotificationRequest));

        private JsonTypeInfo<global::Plugin.LocalNotification.NotificationRequest> Create_NotificationRequest(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Plugin.LocalNotification.NotificationRequest>(options, out JsonTypeInfo<global::Plugin.LocalNotification.NotificationRequest> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::Plugin.LocalNotification.NotificationRequest>
                {
                    ObjectCreator = static () => new global::Plugin.LocalNotification.NotificationRequest(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = null,
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Plugin.LocalNotification.NotificationRequest).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = NotificationRequestSerializeHandler
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] AndroidOptionsPropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[0];

            return properties;
        }

        private void AndroidOptionsSerializeHandler(Utf8JsonWriter writer, global::Plugin.LocalNotification.AndroidOption.AndroidOptions value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteEndObject();
        }

        private JsonTypeInfo<global::Plugin.LocalNotification.AndroidOption.AndroidGeofenceOptions> Create_AndroidGeofenceOptions(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Plugin.LocalNotification.AndroidOption.AndroidGeofenceOptions>(options, out JsonTypeInfo<global::Plugin.LocalNotification.AndroidOption.AndroidGeofenceOptions> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::Plugin.LocalNotification.AndroidOption.AndroidGeofenceOptions>
                {
                    ObjectCreator = static () => new global::Plugin.LocalNotification.AndroidOption.AndroidGeofenceOptions(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => Array.Empty<JsonPropertyInfo>(),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Plugin.LocalNotification.AndroidOption.AndroidGeofenceOptions).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = null
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<global::Plugin.LocalNotification.iOSOption.iOSGeofenceOptions> Create_iOSGeofenceOptions(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Plugin.LocalNotification.iOSOption.iOSGeofenceOptions>(options, out JsonTypeInfo<global::Plugin.LocalNotification.iOSOption.iOSGeofenceOptions> jsonTypeInfo))
            {
                var objectInfo = new JsonObjectInfoValues<global::Plugin.LocalNotification.iOSOption.iOSGeofenceOptions>
                {
                    ObjectCreator = static () => new global::Plugin.LocalNotification.iOSOption.iOSGeofenceOptions(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => Array.Empty<JsonPropertyInfo>(),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Plugin.LocalNotification.iOSOption.iOSGeofenceOptions).GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, binder: null, Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = null
                };

                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private JsonTypeInfo<global::Plugin.LocalNotification.NotificationRepeat> Create_NotificationRepeat(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Plugin.LocalNotification.NotificationRepeat>(options, out JsonTypeInfo<global::Plugin.LocalNotification.NotificationRepeat> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::Plugin.LocalNotification.NotificationRepeat>(options, JsonMetadataServices.GetEnumConverter<global::Plugin.LocalNotification.NotificationRepeat>(options));
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static JsonPropertyInfo[] NotificationRequestSchedulePropInit(JsonSerializerOptions options)
        {
            var properties = new JsonPropertyInfo[0];

            return properties;
        }

        private void NotificationRequestScheduleSerializeHandler(Utf8JsonWriter writer, global::Plugin.LocalNotification.NotificationRequestSchedule value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteEndObject();
        }

        private void WindowsOptionsSerializeHandler(Utf8JsonWriter writer, global::Plugin.LocalNotification.WindowsOption.WindowsOptions value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteEndObject();
        }
    }
}

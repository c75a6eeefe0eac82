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
    }
}

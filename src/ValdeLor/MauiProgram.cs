/*
 * Builds the MAUI app around App and registers the Community Toolkit and map support.
 */
using CommunityToolkit.Maui;

namespace ValdeLor;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseMauiMaps();

        return builder.Build();
    }
}

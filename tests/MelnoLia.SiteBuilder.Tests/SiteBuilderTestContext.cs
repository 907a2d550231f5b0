using MelnoLia.AMS.Interfaces;
using MelnoLia.AMS.Services;
using MelnoLia.SiteBuilder.Modules;
using Microsoft.Extensions.DependencyInjection;
using Radzen;

namespace MelnoLia.SiteBuilder.Tests;

/// <summary>
/// bUnit context with Radzen's services, loose JS interop and the module registry holding the
/// built-in widget module, as a host registers them.
/// </summary>
public abstract class SiteBuilderTestContext : BunitContext
{
    protected SiteBuilderTestContext()
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddRadzenComponents();
        Services.AddSingleton<IAppModule, BuiltinWidgetsModule>();
        Services.AddSingleton<ModuleRegistry>();
    }
}

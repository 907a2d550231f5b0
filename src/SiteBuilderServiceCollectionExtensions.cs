using Microsoft.Extensions.DependencyInjection;
using MelnoLia.SiteBuilder.Services;

namespace MelnoLia.SiteBuilder
{
    /// <summary>
    /// Extension methods for registering SiteBuilder services in the DI container.
    /// Call these in your host's Program.cs.
    /// </summary>
    public static class SiteBuilderServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the ISiteBuilderApiClient implementation.
        /// You must provide the concrete implementation.
        /// </summary>
        public static IServiceCollection AddSiteBuilder<TApiClient>(this IServiceCollection services)
            where TApiClient : class, ISiteBuilderApiClient
        {
            // Scoped, so each user session (Blazor circuit) gets its own client. Calling this
            // twice adds a second registration, and resolving the interface returns the last one
            // added.
            services.AddScoped<ISiteBuilderApiClient, TApiClient>();
            // Returning the same collection lets host registrations be chained.
            return services;
        }

        /// <summary>
        /// Registers an optional thumbnail picker service.
        /// </summary>
        public static IServiceCollection AddSiteBuilderThumbnailPicker<TPicker>(this IServiceCollection services)
            where TPicker : class, ISiteThumbnailPickerService
        {
            // Scoped like the API client, so a picker may depend on the session's client without a
            // lifetime mismatch.
            services.AddScoped<ISiteThumbnailPickerService, TPicker>();
            return services;
        }

        /// <summary>
        /// Registers an optional preview service.
        /// </summary>
        public static IServiceCollection AddSiteBuilderPreviewService<TPreview>(this IServiceCollection services)
            where TPreview : class, ISiteBuilderPreviewService
        {
            // If this is never called, the preview interface has no registration.
            services.AddScoped<ISiteBuilderPreviewService, TPreview>();
            return services;
        }
    }
}

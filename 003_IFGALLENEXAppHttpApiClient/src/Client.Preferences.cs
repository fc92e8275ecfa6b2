using IF.Api.Http.Abstractions;
namespace IF.GALLENEX.App.Http.Api.Client
{
#pragma warning disable 1591

	#pragma warning disable 108 // Disable "CS0108 '{derivedDto}.ToJson()' hides inherited member '{dtoBase}.ToJson()'. Use the new keyword if hiding was intended."

	[System.CodeDom.Compiler.GeneratedCode("NSwag", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IPreferencesClient : IVersionedApiClient
    {

        /// <summary>
        /// Resolve the effective update track for one supported rich client (Planning GALLENEX and Lattice, April 2026).
        /// </summary>
        /// <param name="richClientSecondaryId">The public secondary id from the URL path.</param>
        /// <param name="platform">Case-insensitive platform selector used for the update lookup. </param>
        /// <param name="environmentSecondaryId">An optional secondary id for the pre defined EdgeGravity environment.</param>
        /// <param name="stable">
        ///             An optional boolean value for returning the latest stable version. In Pilot mode the latest Beta. In Prod mode the latest stable
        ///             </param>
        /// <returns>The latest version information</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<RichClientLatestVersionViewModel> GetRichClientLatestVersionAsync(System.Guid richClientSecondaryId, string platform, System.Guid environmentSecondaryId, bool? stable);
        
        /// <summary>
        /// Resolve the effective update track for one supported rich client (Planning GALLENEX and Lattice, April 2026).
        /// </summary>
        /// <param name="richClientSecondaryId">The public secondary id from the URL path.</param>
        /// <param name="platform">Case-insensitive platform selector used for the update lookup. </param>
        /// <param name="environmentSecondaryId">An optional secondary id for the pre defined EdgeGravity environment.</param>
        /// <param name="stable">
        ///             An optional boolean value for returning the latest stable version. In Pilot mode the latest Beta. In Prod mode the latest stable
        ///             </param>
        /// <returns>The latest version information</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<RichClientLatestVersionViewModel> GetRichClientLatestVersionAsync(System.Guid richClientSecondaryId, string platform, System.Guid environmentSecondaryId, bool? stable, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Return the bootstrap catalog of supported durable preference keys and runtime setting names for this API family (never hardcoded in the client).
        /// </summary>
        /// <returns>The catalog</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<PreferenceKeyCatalogViewModel> GetPreferenceKeysAsync();

        /// <summary>
        /// Return the bootstrap catalog of supported durable preference keys and runtime setting names for this API family (never hardcoded in the client).
        /// </summary>
        /// <returns>The catalog</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<PreferenceKeyCatalogViewModel> GetPreferenceKeysAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Return durable preferences and optional runtime settings merged for one rich client (installation-scoped: caller must be a User).
        /// </summary>
        /// <param name="settingFilter">Optional comma-separated logical setting names (lowercase ids) to limit runtime output. </param>
        /// <returns>The merged preferences</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<RichClientPreferencesViewModel> GetRichClientPreferencesAsync(System.Guid richClientSecondaryId, string platform, string settingFilter);
        
        /// <summary>
        /// Return durable preferences and optional runtime settings merged for one rich client (installation-scoped: caller must be a User).
        /// </summary>
        /// <param name="settingFilter">Optional comma-separated logical setting names (lowercase ids) to limit runtime output. </param>
        /// <returns>The merged preferences</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<RichClientPreferencesViewModel> GetRichClientPreferencesAsync(System.Guid richClientSecondaryId, string platform, string settingFilter, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Merge desired preference assignments (community override wins). Accepted per item when the effective value changes; no-op when unchanged.
        /// </summary>
        /// <returns>Per-key outcome</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UpdateRichClientPreferencesResultViewModel> UpdateRichClientPreferencesAsync(System.Guid richClientSecondaryId, string platform, UpdateRichClientPreferencesInputModel body);
        
        /// <summary>
        /// Merge desired preference assignments (community override wins). Accepted per item when the effective value changes; no-op when unchanged.
        /// </summary>
        /// <returns>Per-key outcome</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UpdateRichClientPreferencesResultViewModel> UpdateRichClientPreferencesAsync(System.Guid richClientSecondaryId, string platform, UpdateRichClientPreferencesInputModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Return durable preferences and optional runtime settings merged for the global (cross-installation) scope. Any user may read.
        /// </summary>
        /// <param name="settingFilter">Optional comma-separated logical setting names (lowercase ids) to limit runtime output. </param>
        /// <returns>The merged preferences</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<RichClientPreferencesViewModel> GetGlobalPreferencesAsync(string settingFilter);
        
        /// <summary>
        /// Return durable preferences and optional runtime settings merged for the global (cross-installation) scope. Any user may read.
        /// </summary>
        /// <param name="settingFilter">Optional comma-separated logical setting names (lowercase ids) to limit runtime output. </param>
        /// <returns>The merged preferences</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<RichClientPreferencesViewModel> GetGlobalPreferencesAsync(string settingFilter, System.Threading.CancellationToken cancellationToken);

        /// <summary>
        /// Merge desired preference assignments for the global (cross-installation) scope. Admin-only; community override wins.
        /// </summary>
        /// <returns>Per-key outcome</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UpdateRichClientPreferencesResultViewModel> UpdateGlobalPreferencesAsync(UpdateRichClientPreferencesInputModel body);
        
        /// <summary>
        /// Merge desired preference assignments for the global (cross-installation) scope. Admin-only; community override wins.
        /// </summary>
        /// <returns>Per-key outcome</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        System.Threading.Tasks.Task<UpdateRichClientPreferencesResultViewModel> UpdateGlobalPreferencesAsync(UpdateRichClientPreferencesInputModel body, System.Threading.CancellationToken cancellationToken);
    }

}

#pragma warning restore 1591

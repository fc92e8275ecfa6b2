namespace IF.GALLENEX.App.Http.Api.Client
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "14.6.3.0 (NJsonSchema v11.5.2.0 (Newtonsoft.Json v13.0.0.0))")]
    public interface IGeneralClient : IF.Api.Http.Abstractions.IVersionedApiClient
    {
        /// <summary>Returns the current user</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<CurrentUserViewModel> GetCurrentUserAsync();
        
        /// <summary>Returns the current user</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<CurrentUserViewModel> GetCurrentUserAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>Provides the ability to check to see if the user has the required roles</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<bool> ValidateRolesAuthorizationRequirementAsync(ValidateRolesAuthorizationRequirementModel body);
        
        /// <summary>Provides the ability to check to see if the user has the required roles</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<bool> ValidateRolesAuthorizationRequirementAsync(ValidateRolesAuthorizationRequirementModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Returns a list of authorized users.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<AuthorizatedUserListViewModel> GetAuthorizedUsersAsync();
        
        /// <summary>Returns a list of authorized users.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<AuthorizatedUserListViewModel> GetAuthorizedUsersAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates a short-term storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<ShortTermStorageRowViewModel> CreateShortTermStorageAsync(ShortTermStorageCreateModel body);
        
        /// <summary>Creates a short-term storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<ShortTermStorageRowViewModel> CreateShortTermStorageAsync(ShortTermStorageCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets a list of short-term storages by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<ShortTermStorageListViewModel> GetShortTermStoragesAsync(string role);
        
        /// <summary>Gets a list of short-term storages by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<ShortTermStorageListViewModel> GetShortTermStoragesAsync(string role, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets the details of a specific short-term storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<ShortTermStorageViewModel> GetShortTermStorageAsync(System.Guid shortTermStorageSecondaryId);
        
        /// <summary>Gets the details of a specific short-term storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<ShortTermStorageViewModel> GetShortTermStorageAsync(System.Guid shortTermStorageSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Edits a short-term storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<ShortTermStorageRowViewModel> EditShortTermStorageAsync(System.Guid shortTermStorageSecondaryId, ShortTermStorageEditModel body);
        
        /// <summary>Edits a short-term storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<ShortTermStorageRowViewModel> EditShortTermStorageAsync(System.Guid shortTermStorageSecondaryId, ShortTermStorageEditModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Deletes a specified short-term storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<ShortTermStorageRowViewModel> DeleteShortTermStorageAsync(System.Guid shortTermStorageSecondaryId);
        
        /// <summary>Deletes a specified short-term storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<ShortTermStorageRowViewModel> DeleteShortTermStorageAsync(System.Guid shortTermStorageSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates a metric storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<MetricStorageRowViewModel> CreateMetricStorageAsync(MetricStorageCreateModel body);
        
        /// <summary>Creates a metric storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<MetricStorageRowViewModel> CreateMetricStorageAsync(MetricStorageCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets a list of metric storages by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<MetricStorageListViewModel> GetMetricStoragesAsync(string role);
        
        /// <summary>Gets a list of metric storages by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<MetricStorageListViewModel> GetMetricStoragesAsync(string role, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets the details of a specific metric storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<MetricStorageViewModel> GetMetricStorageAsync(System.Guid metricStorageSecondaryId);
        
        /// <summary>Gets the details of a specific metric storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<MetricStorageViewModel> GetMetricStorageAsync(System.Guid metricStorageSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Edits a metric storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<MetricStorageRowViewModel> EditMetricStorageAsync(System.Guid metricStorageSecondaryId, MetricStorageEditModel body);
        
        /// <summary>Edits a metric storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<MetricStorageRowViewModel> EditMetricStorageAsync(System.Guid metricStorageSecondaryId, MetricStorageEditModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Deletes a specified metric storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<MetricStorageRowViewModel> DeleteMetricStorageAsync(System.Guid metricStorageSecondaryId);
        
        /// <summary>Deletes a specified metric storage</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<MetricStorageRowViewModel> DeleteMetricStorageAsync(System.Guid metricStorageSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates a speech</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpeechRowViewModel> CreateSpeechAsync(SpeechCreateModel body);
        
        /// <summary>Creates a speech</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpeechRowViewModel> CreateSpeechAsync(SpeechCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets a list of speeches by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpeechListViewModel> GetSpeechesAsync(string role);
        
        /// <summary>Gets a list of speeches by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpeechListViewModel> GetSpeechesAsync(string role, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets the details of a specific speech</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpeechViewModel> GetSpeechAsync(System.Guid speechSecondaryId);
        
        /// <summary>Gets the details of a specific speech</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpeechViewModel> GetSpeechAsync(System.Guid speechSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Edits a speech</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpeechRowViewModel> EditSpeechAsync(System.Guid speechSecondaryId, SpeechEditModel body);
        
        /// <summary>Edits a speech</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpeechRowViewModel> EditSpeechAsync(System.Guid speechSecondaryId, SpeechEditModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Deletes a specified speech</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpeechRowViewModel> DeleteSpeechAsync(System.Guid speechSecondaryId);
        
        /// <summary>Deletes a specified speech</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpeechRowViewModel> DeleteSpeechAsync(System.Guid speechSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets the list of voices</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<VoiceCatalogViewModel> GetVoicesAsync();
        
        /// <summary>Gets the list of voices</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<VoiceCatalogViewModel> GetVoicesAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates a space</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpaceRowViewModel> CreateSpaceAsync(SpaceCreateModel body);
        
        /// <summary>Creates a space</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpaceRowViewModel> CreateSpaceAsync(SpaceCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets a list of spaces</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpaceListViewModel> GetSpacesAsync();
        
        /// <summary>Gets a list of spaces</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpaceListViewModel> GetSpacesAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets the details of a specific space</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpaceViewModel> GetSpaceAsync(System.Guid spaceSecondaryId);
        
        /// <summary>Gets the details of a specific space</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpaceViewModel> GetSpaceAsync(System.Guid spaceSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Edits a space</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpaceRowViewModel> EditSpaceAsync(System.Guid spaceSecondaryId, SpaceEditModel body);
        
        /// <summary>Edits a space</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpaceRowViewModel> EditSpaceAsync(System.Guid spaceSecondaryId, SpaceEditModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Deletes a specified space</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpaceRowViewModel> DeleteSpaceAsync(System.Guid spaceSecondaryId);
        
        /// <summary>Deletes a specified space</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SpaceRowViewModel> DeleteSpaceAsync(System.Guid spaceSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Submits a quick-start request</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<QuickStartViewModel> CreateQuickStartAsync(QuickStartCreateModel body);
        
        /// <summary>Submits a quick-start request</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<QuickStartViewModel> CreateQuickStartAsync(QuickStartCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets the current quick-start status</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<QuickStartViewModel> GetQuickStartAsync();
        
        /// <summary>Gets the current quick-start status</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<QuickStartViewModel> GetQuickStartAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>Set or update the caller's grid position</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<PositionViewModel> SetMyGridPositionAsync(System.Guid gridSecondaryId, string if_Match, SetGridPositionInputModel body);
        
        /// <summary>Set or update the caller's grid position</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<PositionViewModel> SetMyGridPositionAsync(System.Guid gridSecondaryId, string if_Match, SetGridPositionInputModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Get the caller's grid position</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<PositionViewModel> GetMyGridPositionAsync(System.Guid gridSecondaryId);
        
        /// <summary>Get the caller's grid position</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<PositionViewModel> GetMyGridPositionAsync(System.Guid gridSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Page the caller's positions across all grids</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<PositionPageViewModel> GetMyPositionsAsync(string cursor, System.Nullable<int> limit);
        
        /// <summary>Page the caller's positions across all grids</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<PositionPageViewModel> GetMyPositionsAsync(string cursor, System.Nullable<int> limit, System.Threading.CancellationToken cancellationToken);

        /// <summary>Lists the effective permissions on an entity.</summary>
        /// <returns>Returns the matching permissions list.</returns>
        System.Threading.Tasks.Task<EffectivePermissionsListViewModel> GetEffectivePermissionsAsync(string entityType, System.Guid entitySecondaryId);
        
        /// <summary>Lists the effective permissions on an entity.</summary>
        /// <returns>Returns the matching permissions list.</returns>
        System.Threading.Tasks.Task<EffectivePermissionsListViewModel> GetEffectivePermissionsAsync(string entityType, System.Guid entitySecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Removes a direct permission grant for the named user on the named entity.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<RemovePermissionResponseViewModel> RemoveDirectPermissionAsync(string entityType, System.Guid entitySecondaryId, System.Guid userSecondaryId);
        
        /// <summary>Removes a direct permission grant for the named user on the named entity.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<RemovePermissionResponseViewModel> RemoveDirectPermissionAsync(string entityType, System.Guid entitySecondaryId, System.Guid userSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates an invitation for the named entity.</summary>
        /// <returns>Returns the newly created invitation.</returns>
        System.Threading.Tasks.Task<InvitationRowViewModel> CreateInvitationAsync(string entityType, System.Guid entitySecondaryId, CreateInvitationModel body);
        
        /// <summary>Creates an invitation for the named entity.</summary>
        /// <returns>Returns the newly created invitation.</returns>
        System.Threading.Tasks.Task<InvitationRowViewModel> CreateInvitationAsync(string entityType, System.Guid entitySecondaryId, CreateInvitationModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Lists invitations for the named entity.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<InvitationListViewModel> ListInvitationsAsync(string entityType, System.Guid entitySecondaryId);
        
        /// <summary>Lists invitations for the named entity.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<InvitationListViewModel> ListInvitationsAsync(string entityType, System.Guid entitySecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Deletes (revokes) an invitation of the named entity.</summary>
        /// <returns>Returns the deleted invitation.</returns>
        System.Threading.Tasks.Task<InvitationRowViewModel> DeleteInvitationAsync(string entityType, System.Guid entitySecondaryId, System.Guid invitationSecondaryId);
        
        /// <summary>Deletes (revokes) an invitation of the named entity.</summary>
        /// <returns>Returns the deleted invitation.</returns>
        System.Threading.Tasks.Task<InvitationRowViewModel> DeleteInvitationAsync(string entityType, System.Guid entitySecondaryId, System.Guid invitationSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Preview of an invitation by token.</summary>
        /// <returns>Returns the invitation preview.</returns>
        System.Threading.Tasks.Task<InvitationPreviewViewModel> GetInvitationPreviewAsync(string token);
        
        /// <summary>Preview of an invitation by token.</summary>
        /// <returns>Returns the invitation preview.</returns>
        System.Threading.Tasks.Task<InvitationPreviewViewModel> GetInvitationPreviewAsync(string token, System.Threading.CancellationToken cancellationToken);

        /// <summary>Accepts an invitation by token.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<AcceptInvitationResponseViewModel> AcceptInvitationAsync(string token);
        
        /// <summary>Accepts an invitation by token.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<AcceptInvitationResponseViewModel> AcceptInvitationAsync(string token, System.Threading.CancellationToken cancellationToken);

        /// <summary>Enter an instance.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<EnterInstanceViewModel> EnterInstanceAsync(EnterInstanceInputModel body);
        
        /// <summary>Enter an instance.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<EnterInstanceViewModel> EnterInstanceAsync(EnterInstanceInputModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates a GridInstance for a grid.</summary>
        /// <returns>Returns the newly created GridInstance.</returns>
        System.Threading.Tasks.Task<GridInstanceViewModel> CreateGridInstanceAsync(System.Guid gridSecondaryId);
        
        /// <summary>Creates a GridInstance for a grid.</summary>
        /// <returns>Returns the newly created GridInstance.</returns>
        System.Threading.Tasks.Task<GridInstanceViewModel> CreateGridInstanceAsync(System.Guid gridSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates a SpaceInstance for a space.</summary>
        /// <returns>Returns the newly created SpaceInstance.</returns>
        System.Threading.Tasks.Task<SpaceInstanceViewModel> CreateSpaceInstanceAsync(System.Guid spaceSecondaryId);
        
        /// <summary>Creates a SpaceInstance for a space.</summary>
        /// <returns>Returns the newly created SpaceInstance.</returns>
        System.Threading.Tasks.Task<SpaceInstanceViewModel> CreateSpaceInstanceAsync(System.Guid spaceSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets an instance.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridInstanceViewModel> GetInstanceAsync(System.Guid instanceSecondaryId);
        
        /// <summary>Gets an instance.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridInstanceViewModel> GetInstanceAsync(System.Guid instanceSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Leave an instance.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task LeaveInstanceAsync(System.Guid instanceSecondaryId);
        
        /// <summary>Leave an instance.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task LeaveInstanceAsync(System.Guid instanceSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates a hub</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<HubRowViewModel> CreateHubAsync(HubCreateModel body);
        
        /// <summary>Creates a hub</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<HubRowViewModel> CreateHubAsync(HubCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets a list of hubs by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<HubListViewModel> GetHubsAsync(string role);
        
        /// <summary>Gets a list of hubs by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<HubListViewModel> GetHubsAsync(string role, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets the details of a specific hub</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<HubViewModel> GetHubAsync(System.Guid hubSecondaryId);
        
        /// <summary>Gets the details of a specific hub</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<HubViewModel> GetHubAsync(System.Guid hubSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Edits a hub</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<HubRowViewModel> EditHubAsync(System.Guid hubSecondaryId, HubEditModel body);
        
        /// <summary>Edits a hub</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<HubRowViewModel> EditHubAsync(System.Guid hubSecondaryId, HubEditModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Deletes a hub</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<HubRowViewModel> DeleteHubAsync(System.Guid hubSecondaryId);
        
        /// <summary>Deletes a hub</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<HubRowViewModel> DeleteHubAsync(System.Guid hubSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Get information about the connection for the hub</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<HubViewModel> GetHubConnectionAsync(System.Guid hubSecondaryId);
        
        /// <summary>Get information about the connection for the hub</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<HubViewModel> GetHubConnectionAsync(System.Guid hubSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates a grid</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridRowViewModel> CreateGridAsync(GridCreateModel body);
        
        /// <summary>Creates a grid</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridRowViewModel> CreateGridAsync(GridCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Lists grids, optionally filtered by role and scope, optionally including usage.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridListViewModel> GetGridsAsync(string role, System.Nullable<Scope> scope, System.Nullable<bool> includeUsage);
        
        /// <summary>Lists grids, optionally filtered by role and scope, optionally including usage.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridListViewModel> GetGridsAsync(string role, System.Nullable<Scope> scope, System.Nullable<bool> includeUsage, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets a grid</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridViewModel> GetGridAsync(System.Guid gridSecondaryId);
        
        /// <summary>Gets a grid</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridViewModel> GetGridAsync(System.Guid gridSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Edits a grid</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridRowViewModel> EditGridAsync(System.Guid gridSecondaryId, GridEditModel body);
        
        /// <summary>Edits a grid</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridRowViewModel> EditGridAsync(System.Guid gridSecondaryId, GridEditModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Deletes a grid.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridRowViewModel> DeleteGridAsync(System.Guid gridSecondaryId, string confirm);
        
        /// <summary>Deletes a grid.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridRowViewModel> DeleteGridAsync(System.Guid gridSecondaryId, string confirm, System.Threading.CancellationToken cancellationToken);

        /// <summary>Sets the layout source for a grid.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridLayoutSourceViewModel> SetGridLayoutSourceAsync(System.Guid gridSecondaryId, GridLayoutSourceEditModel body);
        
        /// <summary>Sets the layout source for a grid.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridLayoutSourceViewModel> SetGridLayoutSourceAsync(System.Guid gridSecondaryId, GridLayoutSourceEditModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Rotates the key of a grid.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task RotateGridKeyAsync(System.Guid gridSecondaryId);
        
        /// <summary>Rotates the key of a grid.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task RotateGridKeyAsync(System.Guid gridSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets the grids that can be picked, by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridPickerListViewModel> GetGridPickerAsync(string role);
        
        /// <summary>Gets the grids that can be picked, by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridPickerListViewModel> GetGridPickerAsync(string role, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets a grid's analytics configuration.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridAnalyticsConfigurationViewModel> GetAnalyticsConfigurationAsync(System.Guid gridSecondaryId);
        
        /// <summary>Gets a grid's analytics configuration.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridAnalyticsConfigurationViewModel> GetAnalyticsConfigurationAsync(System.Guid gridSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Returns the grid's hub configuration.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridHubConfigurationViewModel> GetGridHubConfigurationAsync(System.Guid gridSecondaryId);
        
        /// <summary>Returns the grid's hub configuration.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridHubConfigurationViewModel> GetGridHubConfigurationAsync(System.Guid gridSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Validates the caller's access to a grid.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task ValidateGridAccessAsync(System.Guid gridSecondaryId);
        
        /// <summary>Validates the caller's access to a grid.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task ValidateGridAccessAsync(System.Guid gridSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Records node usage for a grid.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridNodeViewModel> RecordNodeUsageAsync(System.Guid gridSecondaryId, string node);
        
        /// <summary>Records node usage for a grid.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridNodeViewModel> RecordNodeUsageAsync(System.Guid gridSecondaryId, string node, System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates a grid template</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridTemplateRowViewModel> CreateGridTemplateAsync(GridTemplateCreateModel body);
        
        /// <summary>Creates a grid template</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridTemplateRowViewModel> CreateGridTemplateAsync(GridTemplateCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Lists grid templates by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridTemplateListViewModel> GetGridTemplatesAsync(string role);
        
        /// <summary>Lists grid templates by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridTemplateListViewModel> GetGridTemplatesAsync(string role, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets a grid template</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridTemplateViewModel> GetGridTemplateAsync(System.Guid gridTemplateSecondaryId);
        
        /// <summary>Gets a grid template</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridTemplateViewModel> GetGridTemplateAsync(System.Guid gridTemplateSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Edits a grid template</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridTemplateRowViewModel> EditGridTemplateAsync(System.Guid gridTemplateSecondaryId, GridTemplateEditModel body);
        
        /// <summary>Edits a grid template</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridTemplateRowViewModel> EditGridTemplateAsync(System.Guid gridTemplateSecondaryId, GridTemplateEditModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Deletes a grid template</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridTemplateRowViewModel> DeleteGridTemplateAsync(System.Guid gridTemplateSecondaryId);
        
        /// <summary>Deletes a grid template</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridTemplateRowViewModel> DeleteGridTemplateAsync(System.Guid gridTemplateSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates an environment</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<EnvironmentRowViewModel> CreateEnvironmentAsync(EnvironmentCreateModel body);
        
        /// <summary>Creates an environment</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<EnvironmentRowViewModel> CreateEnvironmentAsync(EnvironmentCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Lists environments by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<EnvironmentListViewModel> GetEnvironmentsAsync(string role);
        
        /// <summary>Lists environments by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<EnvironmentListViewModel> GetEnvironmentsAsync(string role, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets the details of a specific environment</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<EnvironmentViewModel> GetEnvironmentAsync(System.Guid environmentSecondaryId);
        
        /// <summary>Gets the details of a specific environment</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<EnvironmentViewModel> GetEnvironmentAsync(System.Guid environmentSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Edits an environment</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<EnvironmentRowViewModel> EditEnvironmentAsync(System.Guid environmentSecondaryId, EnvironmentEditModel body);
        
        /// <summary>Edits an environment</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<EnvironmentRowViewModel> EditEnvironmentAsync(System.Guid environmentSecondaryId, EnvironmentEditModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Deletes an environment</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<EnvironmentRowViewModel> DeleteEnvironmentAsync(System.Guid environmentSecondaryId, string confirm);
        
        /// <summary>Deletes an environment</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<EnvironmentRowViewModel> DeleteEnvironmentAsync(System.Guid environmentSecondaryId, string confirm, System.Threading.CancellationToken cancellationToken);

        /// <summary>Lists grids of an environment by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridListViewModel> GetEnvironmentGridsAsync(System.Guid environmentSecondaryId, string role);
        
        /// <summary>Lists grids of an environment by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<GridListViewModel> GetEnvironmentGridsAsync(System.Guid environmentSecondaryId, string role, System.Threading.CancellationToken cancellationToken);

        /// <summary>Lists data boundaries by role, optionally only those in rotation.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DataBoundaryListViewModel> GetDataBoundariesAsync(string role, System.Nullable<bool> inRotationOnly);
        
        /// <summary>Lists data boundaries by role, optionally only those in rotation.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<DataBoundaryListViewModel> GetDataBoundariesAsync(string role, System.Nullable<bool> inRotationOnly, System.Threading.CancellationToken cancellationToken);

        /// <summary>Returns the tenant dashboard over an optional date range.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantDashboardViewModel> GetTenantDashboardAsync(System.Guid tenantSecondaryId, System.Nullable<System.DateTimeOffset> from, System.Nullable<System.DateTimeOffset> to);
        
        /// <summary>Returns the tenant dashboard over an optional date range.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantDashboardViewModel> GetTenantDashboardAsync(System.Guid tenantSecondaryId, System.Nullable<System.DateTimeOffset> from, System.Nullable<System.DateTimeOffset> to, System.Threading.CancellationToken cancellationToken);

        /// <summary>Exports the tenant dashboard as a file.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FileResponse> ExportTenantDashboardAsync(System.Guid tenantSecondaryId, System.Nullable<System.DateTimeOffset> from, System.Nullable<System.DateTimeOffset> to);
        
        /// <summary>Exports the tenant dashboard as a file.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<FileResponse> ExportTenantDashboardAsync(System.Guid tenantSecondaryId, System.Nullable<System.DateTimeOffset> from, System.Nullable<System.DateTimeOffset> to, System.Threading.CancellationToken cancellationToken);

        /// <summary>Returns the dashboard of a single environment over an optional date range.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<EnvironmentDashboardViewModel> GetEnvironmentDashboardAsync(System.Guid environmentSecondaryId, System.Nullable<System.DateTimeOffset> from, System.Nullable<System.DateTimeOffset> to);
        
        /// <summary>Returns the dashboard of a single environment over an optional date range.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<EnvironmentDashboardViewModel> GetEnvironmentDashboardAsync(System.Guid environmentSecondaryId, System.Nullable<System.DateTimeOffset> from, System.Nullable<System.DateTimeOffset> to, System.Threading.CancellationToken cancellationToken);

        /// <summary>Returns the origin dashboard over an optional date range.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<OriginDashboardViewModel> GetOriginDashboardAsync(System.Nullable<System.DateTimeOffset> from, System.Nullable<System.DateTimeOffset> to);
        
        /// <summary>Returns the origin dashboard over an optional date range.</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<OriginDashboardViewModel> GetOriginDashboardAsync(System.Nullable<System.DateTimeOffset> from, System.Nullable<System.DateTimeOffset> to, System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates a tenant</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantRowViewModel> CreateTenantAsync(TenantCreateModel body);
        
        /// <summary>Creates a tenant</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantRowViewModel> CreateTenantAsync(TenantCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets a list of tenants by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantListViewModel> GetTenantsAsync(string role);
        
        /// <summary>Gets a list of tenants by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantListViewModel> GetTenantsAsync(string role, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets the details of a specific tenant</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantViewModel> GetTenantAsync(System.Guid tenantSecondaryId);
        
        /// <summary>Gets the details of a specific tenant</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantViewModel> GetTenantAsync(System.Guid tenantSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Edits a tenant</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantRowViewModel> EditTenantAsync(System.Guid tenantSecondaryId, TenantEditModel body);
        
        /// <summary>Edits a tenant</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantRowViewModel> EditTenantAsync(System.Guid tenantSecondaryId, TenantEditModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Deletes a tenant</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantRowViewModel> DeleteTenantAsync(System.Guid tenantSecondaryId);
        
        /// <summary>Deletes a tenant</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantRowViewModel> DeleteTenantAsync(System.Guid tenantSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates a tenant billing profile intent</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantBillingProfileIntentRowViewModel> CreateTenantBillingProfileIntentAsync(TenantBillingProfileIntentCreateModel body);
        
        /// <summary>Creates a tenant billing profile intent</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantBillingProfileIntentRowViewModel> CreateTenantBillingProfileIntentAsync(TenantBillingProfileIntentCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates a tenant billing profile</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantBillingProfileRowViewModel> CreateTenantBillingProfileAsync(TenantBillingProfileCreateModel body);
        
        /// <summary>Creates a tenant billing profile</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantBillingProfileRowViewModel> CreateTenantBillingProfileAsync(TenantBillingProfileCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets a list of tenant billing profiles by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantBillingProfileListViewModel> GetTenantBillingProfilesAsync(string role);
        
        /// <summary>Gets a list of tenant billing profiles by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantBillingProfileListViewModel> GetTenantBillingProfilesAsync(string role, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets the details of a specific tenant billing profile</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantBillingProfileViewModel> GetTenantBillingProfileAsync(System.Guid tenantBillingProfileSecondaryId);
        
        /// <summary>Gets the details of a specific tenant billing profile</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantBillingProfileViewModel> GetTenantBillingProfileAsync(System.Guid tenantBillingProfileSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Deletes a specified tenant billing profile</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantBillingProfileRowViewModel> DeleteTenantBillingProfileAsync(System.Guid tenantBillingProfileSecondaryId);
        
        /// <summary>Deletes a specified tenant billing profile</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantBillingProfileRowViewModel> DeleteTenantBillingProfileAsync(System.Guid tenantBillingProfileSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Edits a tenant billing profile</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantBillingProfileRowViewModel> EditTenantBillingProfileAsync(System.Guid tenantSecondaryId, TenantBillingProfileEditModel body);
        
        /// <summary>Edits a tenant billing profile</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<TenantBillingProfileRowViewModel> EditTenantBillingProfileAsync(System.Guid tenantSecondaryId, TenantBillingProfileEditModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates a subscription</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SubscriptionRowViewModel> CreateSubscriptionAsync(SubscriptionCreateModel body);
        
        /// <summary>Creates a subscription</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SubscriptionRowViewModel> CreateSubscriptionAsync(SubscriptionCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets a list of subscriptions</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SubscriptionListViewModel> GetSubscriptionsAsync(System.Nullable<bool> includeTrialEnvironments, System.Nullable<System.Guid> tenantSecondaryId);
        
        /// <summary>Gets a list of subscriptions</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SubscriptionListViewModel> GetSubscriptionsAsync(System.Nullable<bool> includeTrialEnvironments, System.Nullable<System.Guid> tenantSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets the details of a specific subscription</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SubscriptionViewModel> GetSubscriptionAsync(System.Guid subscriptionSecondaryId);
        
        /// <summary>Gets the details of a specific subscription</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SubscriptionViewModel> GetSubscriptionAsync(System.Guid subscriptionSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Edits a subscription</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SubscriptionRowViewModel> EditSubscriptionAsync(System.Guid subscriptionSecondaryId, SubscriptionEditModel body);
        
        /// <summary>Edits a subscription</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SubscriptionRowViewModel> EditSubscriptionAsync(System.Guid subscriptionSecondaryId, SubscriptionEditModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Cancels a subscription</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SubscriptionRowViewModel> CancelSubscriptionAsync(System.Guid subscriptionSecondaryId, System.Nullable<bool> downgrade);
        
        /// <summary>Cancels a subscription</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<SubscriptionRowViewModel> CancelSubscriptionAsync(System.Guid subscriptionSecondaryId, System.Nullable<bool> downgrade, System.Threading.CancellationToken cancellationToken);

        /// <summary>Applies a promotion code to a subscription</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<ApplyPromotionCodeToSubscriptionViewModel> ApplyPromotionCodeToSubscriptionAsync(System.Guid subscriptionSecondaryId, ApplyPromotionCodeToSubscriptionModel body);
        
        /// <summary>Applies a promotion code to a subscription</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<ApplyPromotionCodeToSubscriptionViewModel> ApplyPromotionCodeToSubscriptionAsync(System.Guid subscriptionSecondaryId, ApplyPromotionCodeToSubscriptionModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Calculates the upcoming amount for a subscription</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<double> GetSubscriptionUpcomingAmountAsync(System.Guid subscriptionSecondaryId);
        
        /// <summary>Calculates the upcoming amount for a subscription</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<double> GetSubscriptionUpcomingAmountAsync(System.Guid subscriptionSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets the billing profile for a specific subscription</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<BillingProfileViewModel> ViewBillingProfileAsync(System.Guid subscriptionSecondaryId);
        
        /// <summary>Gets the billing profile for a specific subscription</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<BillingProfileViewModel> ViewBillingProfileAsync(System.Guid subscriptionSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets a specific product by its external ID</summary>
        /// <returns>Returns a product</returns>
        System.Threading.Tasks.Task<ProductViewModel> GetProductAsync(string externalId);
        
        /// <summary>Gets a specific product by its external ID</summary>
        /// <returns>Returns a product</returns>
        System.Threading.Tasks.Task<ProductViewModel> GetProductAsync(string externalId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets the publishable API key for client-side use</summary>
        /// <returns>Returns a publishable API key</returns>
        System.Threading.Tasks.Task<PublishableApiKeyViewModel> GetPublishableApiKeyAsync();
        
        /// <summary>Gets the publishable API key for client-side use</summary>
        /// <returns>Returns a publishable API key</returns>
        System.Threading.Tasks.Task<PublishableApiKeyViewModel> GetPublishableApiKeyAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets products</summary>
        /// <returns>Returns a list of products.</returns>
        System.Threading.Tasks.Task<ProductListViewModel> GetProductsAsync();
        
        /// <summary>Gets products</summary>
        /// <returns>Returns a list of products.</returns>
        System.Threading.Tasks.Task<ProductListViewModel> GetProductsAsync(System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets a list of audit log entries</summary>
        /// <returns>List of audit log entries.</returns>
        System.Threading.Tasks.Task<AuditListViewModel> GetAuditsAsync(string action, System.Nullable<System.DateTimeOffset> rangeStart, System.Nullable<System.DateTimeOffset> rangeEnd);
        
        /// <summary>Gets a list of audit log entries</summary>
        /// <returns>List of audit log entries.</returns>
        System.Threading.Tasks.Task<AuditListViewModel> GetAuditsAsync(string action, System.Nullable<System.DateTimeOffset> rangeStart, System.Nullable<System.DateTimeOffset> rangeEnd, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets an audit log entry (specific)</summary>
        /// <returns>Audit log entry.</returns>
        System.Threading.Tasks.Task<AuditViewModel> GetAuditAsync(System.Guid auditSecondaryId);
        
        /// <summary>Gets an audit log entry (specific)</summary>
        /// <returns>Audit log entry.</returns>
        System.Threading.Tasks.Task<AuditViewModel> GetAuditAsync(System.Guid auditSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Creates an AI model</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<AiModelRowViewModel> CreateAiModelAsync(AiModelCreateModel body);
        
        /// <summary>Creates an AI model</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<AiModelRowViewModel> CreateAiModelAsync(AiModelCreateModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets a list of AI models by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<AiModelListViewModel> GetAiModelsAsync(string role);
        
        /// <summary>Gets a list of AI models by role</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<AiModelListViewModel> GetAiModelsAsync(string role, System.Threading.CancellationToken cancellationToken);

        /// <summary>Gets the details of a specific AI model</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<AiModelViewModel> GetAiModelAsync(System.Guid aiModelSecondaryId);
        
        /// <summary>Gets the details of a specific AI model</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<AiModelViewModel> GetAiModelAsync(System.Guid aiModelSecondaryId, System.Threading.CancellationToken cancellationToken);

        /// <summary>Edits an AI model</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<AiModelRowViewModel> EditAiModelAsync(System.Guid aiModelSecondaryId, AiModelEditModel body);
        
        /// <summary>Edits an AI model</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<AiModelRowViewModel> EditAiModelAsync(System.Guid aiModelSecondaryId, AiModelEditModel body, System.Threading.CancellationToken cancellationToken);

        /// <summary>Deletes a specified AI model</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<AiModelRowViewModel> DeleteAiModelAsync(System.Guid aiModelSecondaryId);
        
        /// <summary>Deletes a specified AI model</summary>
        /// <returns>OK</returns>
        System.Threading.Tasks.Task<AiModelRowViewModel> DeleteAiModelAsync(System.Guid aiModelSecondaryId, System.Threading.CancellationToken cancellationToken);
    }
}

/*
 * Declares the permissions a user can be granted on a hierarchy node. Each name is its field's
 * name. AddEm2sAuthorization gives the Operator profile data entry and comment viewing, and the
 * Manager profile all four permissions.
 */
using FendaVia.Em2s;

namespace Lordetro.Em2s.Application.Authorization;

public static class PlatformHierarchicalPermissions
{
    public static readonly ProfilePermission ManageUser =
        new(nameof(ManageUser), LocalizableString.FromString("Manage the users of the node"));

    public static readonly ProfilePermission TimeSeriesManualDataEntry =
        new(nameof(TimeSeriesManualDataEntry), LocalizableString.FromString("Enter time series data by hand"));

    public static readonly ProfilePermission ViewEntityComment =
        new(nameof(ViewEntityComment), LocalizableString.FromString("View the comments on the node's entities"));

    public static readonly ProfilePermission ManageEntityComment =
        new(nameof(ManageEntityComment), LocalizableString.FromString("Write and delete the comments on the node's entities"));
}

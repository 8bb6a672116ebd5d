/*
 * Read-only identity of a product: names, logo, key, description, version text, a version date
 * kept as a string rather than a DateTime, and two long identifiers.
 */
namespace solritra.legacy.troller.common.legacyTypes
{
    public interface IRMSProductManager
    {
        string Name { get; }

        string Logo { get; }

        string Key { get; }

        string ShortName { get; }

        string DisplayName { get; }

        string Description { get; }

        string Version { get; }

        string VersionDate { get; }

        long ProductID { get; }

        long WebUpdateID { get; }
    }
}

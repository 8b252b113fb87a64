/*
 * Represents an instance entry whose Id is its Name, where an empty Id marks the default instance.
 */
namespace PriraLix.MobileErp
{
    public class InstanceCommand : CommandLink
    {
        public bool OpenAtStartup { get; set; }
        public string Id => Name;
        public bool IsDefault => string.IsNullOrEmpty(Id);
    }
}

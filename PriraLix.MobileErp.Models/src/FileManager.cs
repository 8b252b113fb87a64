/*
 * Holds one public constant, the scheme name PriraLixCloudScheme.
 */
using System;

namespace PriraLix.MobileErp.Models
{
    public class FileManager
    {
        public const String PriraLixCloudScheme = "negevcloud";
    }
}

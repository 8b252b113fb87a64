using System;
using Com.Rensanor.Symbology;
using Plugin.CortexDecoderUnifiedXF.Abstractions;

namespace Plugin.CortexDecoderUnifiedXF
{
    public static class SymbologyConverter
    {
        /// <summary>
        /// The unified symbology of the decoder's one; both enums carry the decoder's names.
        /// </summary>
        public static CDUnified_SymbologyType Convert(SymbologyType type)
        {
            return (CDUnified_SymbologyType)Enum.Parse(typeof(CDUnified_SymbologyType), type.Name());
        }
    }
}

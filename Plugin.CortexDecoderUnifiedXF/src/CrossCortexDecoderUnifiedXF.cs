using System;

namespace Plugin.CortexDecoderUnifiedXF
{
  /// <summary>
  /// Cross platform CortexDecoderUnifiedXF implemenations
  /// </summary>
  public static class CrossCortexDecoderUnifiedXF
  {
    static Lazy<Abstractions.ICortexDecoderUnifiedXF> Implementation = new Lazy<Abstractions.ICortexDecoderUnifiedXF>(() => CreateCortexDecoderUnifiedXF(), System.Threading.LazyThreadSafetyMode.PublicationOnly);

    /// <summary>
    /// Current settings to use
    /// </summary>
    public static Abstractions.ICortexDecoderUnifiedXF Current
    {
      get
      {
        var ret = Implementation.Value;
        if (ret == null)
        {
          throw NotImplementedInReferenceAssembly();
        }
        return ret;
      }
    }

    static Abstractions.ICortexDecoderUnifiedXF CreateCortexDecoderUnifiedXF()
    {
#if PORTABLE
        return null;
#else
        return new CortexDecoderUnifiedXFImplementation();
#endif
    }

    internal static Exception NotImplementedInReferenceAssembly()
    {
      return new NotImplementedException("This functionality is not implemented in the portable version of this assembly.  You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
    }
  }
}

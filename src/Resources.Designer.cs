namespace GALVOTIX.Authenticator
{
  using System.IO;

  /// <summary>
  ///   用於查詢當地語系化字串等的強類型資源類別。
  /// </summary>
  // 這個類別是自動利用 StronglyTypedResourceBuilder
  // 類別透過類似 ResGen 或 Visual Studio 的工具自動產生。
  // 若要加入或移除成員，請編輯您的 .ResX 檔，然後重新執行 ResGen
  // (利用 /str 選項)，或重建您的 VS 專案。
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  internal class Resources
  {
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "A class's Class_Initialize code must be private if the class is private.")]
    internal Resources()
    {
    }

    /// <summary>
    ///   傳回這個類別使用的快取的 ResourceManager 執行個體。
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager
    {
      get
      {
        if ((resourceMan == null))
        {
          global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GALVOTIX.Authenticator.Resources", typeof(Resources).Assembly);
          resourceMan = temp;
        }
        return resourceMan;
      }
    }

    /// <summary>
    ///   覆寫目前執行緒的 CurrentUICulture 屬性，對象為所有
    ///   使用此強類型資源類別的資源查閱。
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
      get
      {
        return resourceCulture;
      }
      set
      {
        resourceCulture = value;
      }
    }
    internal static byte[] shutter
    {
      get
      {
        object obj = ResourceManager.GetObject("shutter", resourceCulture);
        return ((byte[])(obj));
      }
    }
    internal static System.IO.UnmanagedMemoryStream shutter1
    {
      get
      {
        return ResourceManager.GetStream("shutter1", resourceCulture);
      }
    }
  }
}

namespace PrinoVex.Web.ExecutionService
{
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;

  /// <summary>
  /// Holds fixed texts and option pairs read from encrypted strings; all are set once by the static
  /// constructor before first use.
  /// </summary>
  internal static class ServiceConstants
  {
    internal static string PrimaryText { get; private set; }

    internal static string SecondaryText { get; private set; }

    internal static string TertiaryText { get; private set; }

    internal static List<TextValuePair> Options { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static ServiceConstants()
    {
      PrimaryText = EncryptedStrings.Get(8802);
      TertiaryText = EncryptedStrings.Get(8864);
      var list = new List<TextValuePair>();
      var first = new TextValuePair();
      first.Text = EncryptedStrings.Get(8914);
      first.Value = EncryptedStrings.Get(8952);
      list.Add(first);
      var second = new TextValuePair();
      // This pair uses the same string for both its text and its value.
      second.Text = EncryptedStrings.Get(8992);
      second.Value = EncryptedStrings.Get(8992);
      list.Add(second);
      Options = list;
    }
  }
}

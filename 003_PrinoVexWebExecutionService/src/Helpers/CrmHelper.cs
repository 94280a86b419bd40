using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Security;

namespace PrinoVex.Web.ExecutionService.Helpers
{
  public static class CrmHelper
  {
    public static string CrmApiBaseUrl { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Initialize(IWebHostEnvironment webHostEnvironment)
    {
      CrmHelper.CrmApiBaseUrl = webHostEnvironment.IsDevelopment() 
					     ? EncryptedStrings.Get(9110) 
					     : EncryptedStrings.Get(9040);
    }
  }
}

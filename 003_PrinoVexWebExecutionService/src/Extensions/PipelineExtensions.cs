using log4net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Rewrite;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using PrinoVex.Web.ExecutionService.Exceptions;
using PrinoVex.Web.ExecutionService.Model;
using System;
using System.Net;
using System.Text;
using PrinoVex.Web.Common;
using ErrorCode = PrinoVex.Web.ExecutionService.Model.ErrorCode;

namespace PrinoVex.Web.ExecutionService.Extensions
{
  public static class PipelineExtensions
  {
    public static void UseExceptionHandler(this IApplicationBuilder app, IWebHostEnvironment webHostEnvironment)
    {
      // Logs every unhandled exception and writes an ApiError body.
      app.UseExceptionHandler(errorApp =>
      {
        errorApp.Run(async context =>
        {
          // The content type is set first so that both branches send it.
          context.Response.ContentType = EncryptedStrings.Get(5842);
          var errorFeature = context.Features.Get<IExceptionHandlerFeature>();
          if (errorFeature != null)
          {
            Exception e = errorFeature.Error;
            ILog log = Helper.GetLogger(EncryptedStrings.Get(8738), EncryptedStrings.Get(8772), null);
            log.Error(e);
            // A missing-header failure is the caller's fault, so it gets 400 with a fixed message
            // rather than 500.
            if (e is MissingHttpHeadersException)
            {
                context.Response.StatusCode = (int)HttpStatusCode.BadRequest;
                string error = new ApiError(HttpStatusCode.BadRequest, ErrorCode.MissingHttpHeader)
                {
                  Message = EncryptedStrings.Get(18414)
                }.ToString();
                await context.Response.WriteAsync(error, Encoding.UTF8);
            }
            else
            {
              context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
              // Full exception text, including the stack trace, is sent only in Development. Other
              // environments get a fixed message.
              var message = webHostEnvironment.IsDevelopment() ? e.ToString() : EncryptedStrings.Get(18490);
              string error = new ApiError(HttpStatusCode.InternalServerError, ErrorCode.FatalException)
              {
                Message = message
              }.ToString();
              await context.Response.WriteAsync(error, Encoding.UTF8);
            }
          }
        });
      });
    }

    public static void UseSwaggerUI(this IApplicationBuilder app, string uri, string name)
    {
      app.UseSwaggerUI(c =>
      {
        c.SwaggerEndpoint(uri, name);
      });
    }

    public static void CorsAllowAll(this IApplicationBuilder app)
    {
      // Accepts any origin, method and header. ASP.NET Core refuses AllowAnyOrigin together with
      // AllowCredentials.
      app.UseCors(x => x
          .AllowAnyOrigin()
          .AllowAnyMethod()
          .AllowAnyHeader());
    }

    public static void RewriteClientSideRoutes(this IApplicationBuilder app)
    {
      // skipRemainingRules stops later rewrite rules from running once this one matches.
      app.UseRewriter(new RewriteOptions().AddRewrite(EncryptedStrings.Get(9218), EncryptedStrings.Get(9236), skipRemainingRules: true));
    }

    public static void UseEndpoints(this IApplicationBuilder app)
    {
      // ASP.NET Core requires UseRouting to be called earlier in the pipeline than this.
      app.UseEndpoints(endpoints =>
      {
        endpoints.MapControllers();
      });
    }
  }
}

/*
 * Stores the state of a standard job: its name, resource, status, timestamps, two work counters,
 * configuration text and an optional error. The three enums are written to JSON as names, and
 * StandardJobConfiguration stores them in the database as names too. The error lives in memory as
 * an object and in the ErrorJSON column as JSON text. m_Error serializes the object on save and
 * rebuilds it on load.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrinoVex.Web.Common;

namespace PrinoVex.Web.DataProvider.Model.Master
{
  /// <summary>
  /// Standard Job
  /// </summary>
  [Table("StandardJob")]
  public class StandardJob : BaseEntity
  {
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public StandardJobName Name { get; set; }

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public ResourceName ResourceName { get; set; }

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public JobStatus Status { get; set; }

    public DateTime StartedOn { get; set; }

    public DateTime CompletedOn { get; set; }

    public DateTime LastUpdatedOn { get; set; }

    public int CompletedWork { get; set; }

    public int TotalWork { get; set; }


    public string JobConfiguration { get; set; }


    [NotMapped]
    public Error Error { get; set; } = null;

    [Column("ErrorJSON")]
    public string m_Error
    {
      get
      {
        return JsonConvert.SerializeObject(Error);
      }
      set
      {
        // A malformed value, or one missing ErrorCode, ErrorException, HTTPErrorCode or
        // ErrorMessage, is swallowed and leaves Error unchanged.
        try
        {
          // An empty column and the text "null", which is what a null Error serializes to, both
          // leave Error null.
          if (value != "null" && !string.IsNullOrEmpty(value))
          {
            JObject json = JsonConvert.DeserializeObject<JObject>(value);
            Error error = (Error)Activator.CreateInstance(typeof(Error), ((ErrorCode)Enum.Parse(typeof(ErrorCode), (string)json["ErrorCode"])));
            error.ErrorExceptionJson = json["ErrorException"].ToString();
            error.HTTPErrorCode = (int)json["HTTPErrorCode"].ToObject(typeof(int));
            error.ErrorMessage = json["ErrorMessage"].ToString();
            Error = error;
          }
        }
        catch { }
      }
    }
  }

  internal class StandardJobConfiguration : IEntityTypeConfiguration<StandardJob>
  {
    public void Configure(EntityTypeBuilder<StandardJob> modelBuilder)
    {
      // Each enum is stored by member name rather than number. Renaming a member therefore breaks
      // loading existing rows, because Enum.Parse throws on an unknown name.
      modelBuilder.Property(x => x.Name).HasConversion(v => v.ToString(), v => (StandardJobName)Enum.Parse(typeof(StandardJobName), v));

      modelBuilder.Property(x => x.ResourceName).HasConversion(v => v.ToString(), v => (ResourceName)Enum.Parse(typeof(ResourceName), v));

      modelBuilder.Property(x => x.Status).HasConversion(v => v.ToString(), v => (JobStatus)Enum.Parse(typeof(JobStatus), v));
    }
  }
}

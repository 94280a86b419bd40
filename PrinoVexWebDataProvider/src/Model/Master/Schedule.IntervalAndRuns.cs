/*
 * Defines how a schedule's interval is written to JSON and how each schedule run is stored.
 * ScheduleInterval dates pass through OnlyDateConverter, so only the calendar date reaches JSON,
 * and its enums are written as names. ScheduleRun keeps its error as an object in memory and as
 * JSON text in the ErrorJSON column. m_Error converts between the two forms whenever the entity is
 * saved or loaded.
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
  /// Schedule configuration
  /// </summary>
  public partial class ScheduleConfiguration : IEntityTypeConfiguration<Schedule>
  {
  }
  public class ScheduleInterval
  {
    [JsonConverter(typeof(OnlyDateConverter))]
    public DateTime? StartAt { get; set; } = null;

    [JsonConverter(typeof(OnlyDateConverter))]
    public DateTime? EndAt { get; set; } = null;

    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public ScheduleIntervalType IntervalType { get; set; }
    public int? Hour { get; set; } = null;
    public int? Minutes { get; set; } = null;

    [JsonProperty("DaysOfWeek", ItemConverterType =typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public DayOfWeek[] DaysOfWeek { get; set; } = null;

    public string CronString { get; set; } = null;
  }



  public class OnlyDateConverter: Newtonsoft.Json.Converters.IsoDateTimeConverter
  {
    public OnlyDateConverter()
    {
      // Writing keeps only year, month and day, so any time of day on StartAt or EndAt is lost,
      // and reading expects the same pattern.
      DateTimeFormat = "yyyy-MM-dd";
    }
  }


  /// <summary>
  /// Individual runs
  /// </summary>
  [Table("ScheduleRun")]
  public class ScheduleRun : BaseEntity
  {
    public Schedule Schedule { get; set; }
    public long ScheduleID { get; set; }

    public DateTime TriggeredOn { get; set; }
    [NotMapped]
    public Common.Error Error { get; set; } = null;

    [Column("ErrorJSON")]
    public string m_Error
    {
      get
      {
        // A null Error serializes to the text "null", which the setter below treats as no error.
        return JsonConvert.SerializeObject(Error);
      }
      set
      {
        // Any parse failure, such as a missing key or an unknown code name, is swallowed and
        // leaves Error unchanged.
        try
        {
          if (value != "null" && !string.IsNullOrEmpty(value))
          {
            JObject json = JsonConvert.DeserializeObject<JObject>(value);
            // The error is built through its constructor that takes an ErrorCode, parsed from the
            // stored name; the remaining fields are then copied from their JSON keys.
            Common.Error error = (Common.Error)Activator.CreateInstance(typeof(Common.Error), ((ErrorCode)Enum.Parse(typeof(ErrorCode), (string)json["ErrorCode"])));
            error.ErrorExceptionJson = json["ErrorException"].ToString();
            error.HTTPErrorCode = (int)json["HTTPErrorCode"].ToObject(typeof(int));
            error.ErrorMessage= json["ErrorMessage"].ToString();
            Error = error;
          }
        }
        catch { }
      }
    }
  }

  internal class ScheduledRunsConfiguration : IEntityTypeConfiguration<ScheduleRun>
  {
    public void Configure(EntityTypeBuilder<ScheduleRun> modelBuilder)
    {

    }
  }

}

/*
 * Carries one outgoing mail request: recipient address and name, body text, and whether the body
 * is HTML.
 */
using System.ComponentModel.DataAnnotations;

namespace PrinoVex.Web.ExecutionService.Model
{
    public class MailMessageDTO
    {
        [Required]
        public string To { get; set; }
        [Required]
        public string RecipientName { get; set; }
        [Required]
        public string Body { get; set; }
        [Required]
        public bool IsBodyHtml { get; set; }
    }
}

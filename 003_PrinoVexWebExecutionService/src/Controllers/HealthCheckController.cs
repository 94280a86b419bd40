/*
 * Returns an empty 200 to any authorized caller, which confirms both that the service responds and
 * that the caller's token is accepted.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace PrinoVex.Web.ExecutionService.Controllers
{
    [Authorize]
    [ApiController]
    [Route("api/[controller]")]
    public class HealthCheckController : ControllerBase
    {
        [HttpGet]
        public IActionResult Get()
        {
            return Ok();
        }
    }
}

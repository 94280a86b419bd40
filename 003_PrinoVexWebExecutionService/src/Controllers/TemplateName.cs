/*
 * Names four mapping templates; with no explicit values, UserMapping is 0 and SiteMapping is 3,
 * following declaration order.
 */
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using PrinoVex.Web.DataProvider;
using PrinoVex.Web.ExecutionService.Model;
using PrinoVex.Web.ExecutionService.Services;

namespace PrinoVex.Web.ExecutionService.Controllers
{
    public enum TemplateName
	{
		UserMapping,
		GroupMapping,
		TeamMapping,
		SiteMapping
	}
}

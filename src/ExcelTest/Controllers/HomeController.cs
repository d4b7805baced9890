/*
 * Serves the home and privacy pages, plus an error page that shows the current activity id or, if
 * there is none, the request's trace identifier.
 */
using System.Diagnostics;
using ExcelTest.Models;
using Microsoft.AspNetCore.Mvc;

namespace ExcelTest.Controllers;

public class HomeController : Controller
{
    private readonly ILogger<HomeController> _logger;

    public HomeController(ILogger<HomeController> logger)
    {
        _logger = logger;
    }

    public IActionResult Index()
    {
        return View();
    }

    public IActionResult Privacy()
    {
        return View();
    }

    /// <summary>
    /// No-store caching keeps browsers and proxies from reusing one error page, and its request id,
    /// for a later failure.
    /// </summary>
    [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
    public IActionResult Error()
    {
        return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
    }
}

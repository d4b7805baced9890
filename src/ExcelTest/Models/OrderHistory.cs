/*
 * One order-sheet row; its property names become the posted keys, with StartDate held as
 * day/month/year text.
 */
namespace ExcelTest.Models;

public class OrderHistory
{
    public int OrderId { get; set; }
    public string? ContractId { get; set; }
    public string? ServiceType { get; set; }
    public float ServicePrice { get; set; }
    public string? CreatedBy { get; set; }
    public string? StartDate { get; set; }
    public string? SoldToParty { get; set; }
}

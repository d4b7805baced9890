/*
 * One payment-sheet row; its property names become the posted keys, with Date kept as text.
 */
namespace ExcelTest.Models;

public class PaymentHistory
{
    public int PaymentId { get; set; }
    public float Total { get; set; }
    public string Date { get; set; }
    public int Vat { get; set; }
    public string ActivationId { get; set; }
    public string UserId { get; set; }
}

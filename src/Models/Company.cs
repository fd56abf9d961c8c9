/*
 * A company, known here only by its numeric Id.
 */
namespace Models
{
    public class Company
    {
        public int Id { get; set; }
    }
}

namespace com.selvenex.services.mppa.businessLayer.Models.SaferPayModels
{
    public class Alias
    {
        public string Id { get; set; }
        public int Lifetime { get; set; }
    }
}

namespace com.selvenex.services.mppa.businessLayer.CAT
{
}

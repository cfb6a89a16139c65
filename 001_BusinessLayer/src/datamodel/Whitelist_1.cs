namespace com.selvenex.services.mppa.businessLayer.CAT.V080
{

}

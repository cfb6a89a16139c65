namespace com.selvenex.services.mppa.businessLayer.CAT
{
}

namespace com.selvenex.services.mppa.businessLayer.CAT.V080
{

}

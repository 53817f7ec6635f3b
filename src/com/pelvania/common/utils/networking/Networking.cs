// The utils networking namespace: imported by the scene editor's tool bars, it holds nothing.
namespace com.pelvania.common.utils.networking
{
}

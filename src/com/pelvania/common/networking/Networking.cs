// The networking namespace: imported by the scene editor's view, it holds nothing.
namespace com.pelvania.common.networking
{
}

// The networking namespace: imported by the scene editor's view, it holds nothing yet.
namespace com.pelvania.common.networking
{
}

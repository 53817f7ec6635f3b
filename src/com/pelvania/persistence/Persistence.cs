// The persistence namespace: imported by the media library, it holds nothing.
namespace com.pelvania.persistence
{
}

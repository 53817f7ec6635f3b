// The persistence namespace: imported by the media library, it holds nothing yet.
namespace com.pelvania.persistence
{
}

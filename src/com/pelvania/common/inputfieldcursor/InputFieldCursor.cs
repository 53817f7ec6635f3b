// The input field cursor namespace: imported by the scene editor's bottom tool bar, it holds nothing.
namespace com.pelvania.common.inputfieldcursor
{
}

// Plain stand-in for the Dummiesman OBJ importer, written for this project: the files import its
// namespace only.
namespace Dummiesman { }

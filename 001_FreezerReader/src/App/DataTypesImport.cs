// The first commit's files import the nested types of the class FreezerReader.DataTypes as `using DataTypes;`
// and name FreezerReader.Services, which holds no type: both namespaces are declared here.
global using static FreezerReader.DataTypes;

namespace DataTypes { }
namespace FreezerReader.Services { }

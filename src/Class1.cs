/*
 * Declares an empty class that has no members or behavior.
 */
namespace DrameRo.FileShredder.Core;

public class Class1
{
}

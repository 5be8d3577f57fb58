/*
 * Names what a power press sets: one defense, or every defense of its type.
 */
namespace DefenseManager.Core;

public enum PowerTarget
{
    Defense,
    Type,
}

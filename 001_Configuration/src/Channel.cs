/*
 * Three channels numbered 0 to 2; zero, the default, is Console.
 */
namespace Configuration;
public enum Channel
{
    Console,
    File,
    Email
}

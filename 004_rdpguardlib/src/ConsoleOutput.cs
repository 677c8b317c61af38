/*
 * Thin wrappers: one writes to the console with no newline, two throw a plain Exception with the
 * message, and one discards it.
 */
using System;

public static class ConsoleOutput {
    public static void Write(string message) {
        Console.Write(message);
    }
    public static void ThrowError(string message) {
        throw new Exception(message);
    }
    public static void ThrowFailure(string message) {
        throw new Exception(message);
    }
    public static void Noop(string message) { }
}

/*
 * Enums for the resolved display language and a board mode with Missing and All values.
 */
namespace RentaVex.Core;

public enum Language { Portuguese, English }

public enum BoardMode { Missing, All }

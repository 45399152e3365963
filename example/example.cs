/*
 * Prints the helper's XML of activatable classes for the file path in args[0].
 */
#:project ../src/shared/MetadataHelper.Helper
Console.WriteLine(Microsoft.Cci.Helper.PeReaderHelper.LoadWinmdActivatableClassesAsXml(args[0]));

// Part of the ERP stand-in (see README.md): the base class Encore.ComObject, written in IL so that it has the import
// flag with a plain managed constructor (a C# [ComImport] class gets an internal-call constructor Mono can't resolve).
.assembly extern mscorlib { .publickeytoken = (B7 7A 5C 56 19 34 E0 89) .ver 4:0:0:0 }
.class public auto ansi import beforefieldinit Encore.ComObject extends [mscorlib]System.Object
{
  .method public hidebysig specialname rtspecialname instance void .ctor() cil managed { ldarg.0 call instance void [mscorlib]System.Object::.ctor() ret }
}

// .NET 8 added System.Threading.ITimer; files that import both System.Threading and the Foundation
// utilities mean the Foundation timer.
global using ITimer = Foundation.Core.BusinessLayer.Utilities.ITimer;

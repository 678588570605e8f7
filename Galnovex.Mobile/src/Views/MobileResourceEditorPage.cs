using Galnovex.Sync;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.CompilerServices;

namespace Galnovex.Mobile.Views;

public partial class MobileResourceEditorPage;

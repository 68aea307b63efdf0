#region Using Directives

using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;

#endregion

// 通用信息
// 程序集的公开的信息可以通过如下属性集控制
[assembly: AssemblyTitle("NorleRioInstaller")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyCompany("NorleRio")]
[assembly: AssemblyProduct("义务教育资源一体化服务平台-Windows-321进度")]
[assembly: AssemblyCopyright("Copyright © NorleRio 2016")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// 将ComVisible设置为false将使此程序集中的类型
// 对COM组件不可见。如果需要从COM访问此程序集中的类型
// 请将此类型的ComVisible特性设置为true。
[assembly: ComVisible(false)]

[assembly: ThemeInfo(
	ResourceDictionaryLocation.None, //主题特定资源词典所处的位置
	//(未在页面中找到资源时使用，
	// 或应用程序资源字典中找到时使用)
	ResourceDictionaryLocation.SourceAssembly //常规资源词典所处的位置
	//(未在页面中找到资源时使用，
	// 应用程序或任何主题特定资源词典中都未找到时使用)
)]

// 程序集的版本信息由下列四个值组成: 
//      主版本
//      次版本 
//      生成号
//      修订号
[assembly: AssemblyVersion("1.1.6.0")]
[assembly: AssemblyFileVersion("1.1.6.0")]

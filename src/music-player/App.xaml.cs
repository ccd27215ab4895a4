/*
 * One app-wide service provider, built at type initialization; IZgFileRepository resolves to a
 * single shared ZgFileRepository.
 */
using Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using System.Windows;

namespace music_player
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public static IServiceProvider ServiceProvider { get; } = new ServiceCollection()
            .AddSingleton<IZgFileRepository, ZgFileRepository>()
            .BuildServiceProvider();
    }
}

/*
 * Builds the app's shared resources in code (platform font names, colors, keyed and implicit
 * styles, converters and grid definitions), then merges them into Resources. Order matters: styles
 * read earlier entries by key, so colors and base styles must be added first.
 */
namespace Eldavo.RalveNix.Core
{
    using Prism.DryIoc;

	using Xamarin.Forms;
	using System.Collections.Generic;
	using Eldavo.RalveNix.Core.Controles;
	using Xamarin.Forms.CustomControls.Entries;

	public partial class App : PrismApplication
	{
		#region Recursos

		private void InitializeComponent()
		{
			var recursos = new ResourceDictionary();

			// fontes
			recursos.Add("OpenSansRegular", FontePorPlataforma("OpenSans-Regular", "OpenSans-Regular.ttf#Regular"));
			recursos.Add("OpenSansBold", FontePorPlataforma("OpenSans-Bold", "OpenSans-Bold.ttf#Bold"));
			recursos.Add("OpenSansSemiBoldItalic", FontePorPlataforma("OpenSans-SemiBoldItalic", "OpenSans-SemiBoldItalic.ttf#Italic"));
			recursos.Add("OpenSansSemiBold", FontePorPlataforma("OpenSans-SemiBold", "OpenSans-SemiBold.ttf#Regular"));
			recursos.Add("OpenSansItalic", FontePorPlataforma("OpenSans-Italic", "OpenSans-RegularItalic.ttf#Italic"));
			recursos.Add("OpenSansBoldItalic", FontePorPlataforma("OpenSans-BoldItalic", "OpenSans-BoldItalic.ttf#Bold Italic"));
			recursos.Add("NeutraTextBold", FontePorPlataforma("NeutraText-Bold", "NeutraText-Bold.otf#Bold"));
			recursos.Add("FontAwesomeBrands", FontePorPlataforma("FontAwesome6Brands-Regular", "FontAwesome6Brands.otf#Regular"));
			recursos.Add("FontAwesomeRegular", FontePorPlataforma("FontAwesome6Free-Regular", "FontAwesome6Regular.otf#Regular"));
			recursos.Add("FontAwesomeSolid", FontePorPlataforma("FontAwesome6Free-Solid", "FontAwesome6Solid.otf#Regular"));

			// cores
			recursos.Add("BackgroundColorPage", Color.White);
			recursos.Add("DestaqueCorPrincipal", Color.FromHex("#7F5176"));
			recursos.Add("CorPrincipal", Color.FromHex("#51324E"));
			recursos.Add("CorInstitucional", Color.FromHex("#583563"));
			recursos.Add("CorPrincipalOpacidadeBaixa", Color.FromHex("#1151324E"));
			recursos.Add("CorBackground", Color.FromHex("#F2F2F2"));
			recursos.Add("CorTextoEscuro", Color.FromHex("#4D4E53"));
			recursos.Add("CorDetalhe", Color.FromHex("#1E000000"));
			recursos.Add("BackgroundColorCatalogo", Color.White);
			recursos.Add("CorSeparador", Color.FromHex("#1E000000"));
			recursos.Add("CorTextoClaro", Color.FromHex("#8C8D8E"));
			recursos.Add("CorSímboloEscuro", Color.FromHex("#D3D3D3"));
			recursos.Add("CorSecundaria", Color.FromHex("#FF6F6F"));
			recursos.Add("CorBackgroundPlaceholder", Color.FromHex("#E1E2E2"));
			recursos.Add("CorBackgroundProgresso", Color.FromHex("#F5F5F5"));
			recursos.Add("CorTextoToast", Color.White);
			recursos.Add("CorTextoBotãoToastCompartilhar", Color.FromHex("#D3E140"));
			recursos.Add("CorTextoBotãoToastTentarNovamente", Color.FromHex("#FF6F6F"));

			// estilos
			recursos.Add("ImagemButtonDestaque", new Style(typeof(ImageButton))
			{
				Setters =
				{
					new Setter { Property = ImageButton.AspectProperty, Value = Xamarin.Forms.Aspect.AspectFill },
					new Setter { Property = ImageButton.BorderWidthProperty, Value = 0.3 },
					new Setter { Property = ImageButton.BorderColorProperty, Value = recursos["DestaqueCorPrincipal"] }
				}
			});

			recursos.Add("lblIconesPaginaInicial", new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.FontSizeProperty, Value = 44d },
					new Setter { Property = Label.TextColorProperty, Value = recursos["DestaqueCorPrincipal"] },
					new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
					new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End }
				}
			});

			recursos.Add("StyleMensagemDeValidação", new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.TextColorProperty, Value = recursos["CorSecundaria"] },
					new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) }
				}
			});

			recursos.Add("BoasVindasLoginPage", new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.TextColorProperty, Value = recursos["CorBackground"] },
					new Setter { Property = Label.FontSizeProperty, Value = 20d },
					new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold },
					new Setter { Property = Label.FontFamilyProperty, Value = recursos["OpenSansBold"] }
				}
			});

			recursos.Add(new Style(typeof(NavigationPage))
			{
				Setters =
				{
					new Setter { Property = NavigationPage.BarTextColorProperty, Value = Color.White },
					new Setter { Property = NavigationPage.BarBackgroundColorProperty, Value = recursos["CorPrincipal"] }
				}
			});

			recursos.Add("TextoCatalogoPage", new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.TextColorProperty, Value = recursos["CorTextoEscuro"] }
				}
			});

			recursos.Add("styleBotãoAção", new Style(typeof(Button))
			{
				Setters =
				{
					new Setter { Property = Button.PaddingProperty, Value = new Thickness(0) },
					new Setter { Property = VisualElement.WidthRequestProperty, Value = 115d },
					new Setter { Property = VisualElement.HeightRequestProperty, Value = 29d },
					new Setter { Property = Button.CornerRadiusProperty, Value = 15 },
					new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
					new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End },
					EstadosComuns(
						new VisualState
						{
							Name = "Normal",
							Setters =
							{
								new Setter { Property = VisualElement.BackgroundColorProperty, Value = recursos["CorPrincipal"] },
								new Setter { Property = Button.TextColorProperty, Value = recursos["CorBackground"] }
							}
						},
						EstadoDesabilitado(recursos))
				}
			});

			recursos.Add("styleBotãoAçãoCorClara", new Style(typeof(Button))
			{
				Setters =
				{
					new Setter { Property = Button.PaddingProperty, Value = new Thickness(10, 0, 10, 0) },
					new Setter { Property = VisualElement.WidthRequestProperty, Value = 115d },
					new Setter { Property = VisualElement.HeightRequestProperty, Value = 29d },
					new Setter { Property = Button.CornerRadiusProperty, Value = 15 },
					new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
					new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.End },
					new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold },
					EstadosComuns(
						new VisualState
						{
							Name = "Normal",
							Setters =
							{
								new Setter { Property = VisualElement.BackgroundColorProperty, Value = recursos["CorBackground"] },
								new Setter { Property = Button.TextColorProperty, Value = recursos["CorPrincipal"] }
							}
						},
						EstadoDesabilitado(recursos))
				}
			});

			recursos.Add("styleBotãoAçãoSecundário", new Style(typeof(Button))
			{
				BasedOn = (Style)recursos["styleBotãoAção"],
				Setters =
				{
					EstadosComuns(
						new VisualState
						{
							Name = "Normal",
							Setters =
							{
								new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White },
								new Setter { Property = Button.TextColorProperty, Value = recursos["CorPrincipal"] },
								new Setter { Property = Button.BorderColorProperty, Value = recursos["CorPrincipal"] },
								new Setter { Property = Button.BorderWidthProperty, Value = 1d }
							}
						},
						EstadoDesabilitado(recursos))
				}
			});

			recursos.Add("StyleBotãoVenda", new Style(typeof(Button))
			{
				BasedOn = (Style)recursos["styleBotãoAção"],
				Setters =
				{
					new Setter { Property = VisualElement.WidthRequestProperty, Value = 300d },
					new Setter { Property = VisualElement.HeightRequestProperty, Value = 38d },
					new Setter { Property = Button.CornerRadiusProperty, Value = 19 },
					new Setter { Property = View.MarginProperty, Value = new Thickness(30, 0, 30, 16) },
					new Setter { Property = Button.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Body, typeof(Button)) }
				}
			});

			recursos.Add("StyleBotãoVendaMedio", new Style(typeof(Button))
			{
				BasedOn = (Style)recursos["styleBotãoAção"],
				Setters =
				{
					new Setter { Property = VisualElement.WidthRequestProperty, Value = 180d },
					new Setter { Property = VisualElement.HeightRequestProperty, Value = 38d },
					new Setter { Property = Button.CornerRadiusProperty, Value = 19 },
					new Setter { Property = View.MarginProperty, Value = new Thickness(10, 0, 10, 16) },
					new Setter { Property = Button.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Body, typeof(Button)) }
				}
			});

			recursos.Add(new Style(typeof(Frame))
			{
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White }
				}
			});

			recursos.Add(new Style(typeof(BorderlessEntry))
			{
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White }
				}
			});

			recursos.Add("StyleBotãoVendaSecundário", new Style(typeof(Button))
			{
				BasedOn = (Style)recursos["styleBotãoAçãoSecundário"],
				Setters =
				{
					new Setter { Property = VisualElement.WidthRequestProperty, Value = 300d },
					new Setter { Property = VisualElement.HeightRequestProperty, Value = 38d },
					new Setter { Property = Button.CornerRadiusProperty, Value = 19 },
					new Setter { Property = View.MarginProperty, Value = new Thickness(30, 0, 30, 16) }
				}
			});

			recursos.Add("StyleLabelCorClaro", new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.FontFamilyProperty, Value = recursos["OpenSansRegular"] },
					new Setter { Property = Label.TextColorProperty, Value = recursos["CorTextoClaro"] }
				}
			});

			recursos.Add(new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.FontFamilyProperty, Value = recursos["OpenSansRegular"] },
					new Setter { Property = Label.TextColorProperty, Value = recursos["CorTextoEscuro"] }
				}
			});

			recursos.Add(new Style(typeof(Page))
			{
				ApplyToDerivedTypes = true,
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White }
				}
			});

			recursos.Add(new Style(typeof(Entry))
			{
				Setters =
				{
					new Setter { Property = Entry.FontFamilyProperty, Value = recursos["OpenSansRegular"] },
					new Setter { Property = Entry.TextColorProperty, Value = recursos["CorTextoEscuro"] },
					new Setter { Property = Entry.PlaceholderColorProperty, Value = recursos["CorTextoClaro"] },
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White }
				}
			});

			recursos.Add(new Style(typeof(Button))
			{
				Setters =
				{
					new Setter { Property = Button.FontFamilyProperty, Value = recursos["OpenSansRegular"] }
				}
			});

			recursos.Add(new Style(typeof(SearchBar))
			{
				Setters =
				{
					new Setter { Property = SearchBar.FontFamilyProperty, Value = recursos["OpenSansRegular"] }
				}
			});

			recursos.Add(new Style(typeof(ListView))
			{
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White }
				}
			});

			recursos.Add(new Style(typeof(CustomListView))
			{
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.White }
				}
			});

			recursos.Add("CustomMaskStyle", new Style(typeof(BoxView))
			{
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#80000000") }
				}
			});

			// chaves que as páginas usam e que só outra página definia
			recursos.Add("CorCinzaPrincipal", Color.FromHex("#8C8D8E"));
			recursos.Add("BrowserTitleBackgroundColor", recursos["CorPrincipal"]);
			recursos.Add("BrowserTitleForegroundColor", Color.White);
			recursos.Add("booleanInvertidoConverter", new Converters.BooleanInvertidoConverter());
			recursos.Add("decimalParaMoedaConverter", new Converters.DecimalParaMoedaConverter());
			recursos.Add("DecimalParaMoedaConverter", new Converters.DecimalParaMoedaConverter());
			recursos.Add("decimalParaStringConverter", new Converters.DecimalParaStringConverter());
			recursos.Add("enumParaStringConverter", new Converters.EnumParaStringConverter());
			recursos.Add("listaPreenchidaParaBooleanoConverter", new Converters.ListaPreenchidaParaBooleanoConverter());
			recursos.Add("listaNãoPreenchidaParaBooleanoConverter", new Converters.ListaNãoPreenchidaParaBooleanoConverter());
			recursos.Add("headerFrameStyle", new Style(typeof(Xamarin.Forms.PancakeView.PancakeView))
			{
				Setters =
				{
					new Setter { Property = Xamarin.Forms.PancakeView.PancakeView.PaddingProperty, Value = new Thickness(20) },
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = recursos["CorSeparador"] },
					new Setter { Property = View.MarginProperty, Value = new Thickness(-16, 0) }
				}
			});
			recursos.Add("HeaderTextoStyle", new Style(typeof(Label))
			{
				Setters =
				{
					new Setter { Property = Label.FontFamilyProperty, Value = recursos["OpenSansBold"] },
					new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Body, typeof(Label)) }
				}
			});
			recursos.Add("TabelaRowDefinition", new RowDefinitionCollection { new RowDefinition { Height = GridLength.Star } });
			recursos.Add("TabelaColumnDefinition", new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } });
			var estadosBotãoContador = new VisualStateGroup { Name = "CommonStates" };
			estadosBotãoContador.States.Add(new VisualState { Name = "Normal", Setters = { new Setter { Property = Label.TextColorProperty, Value = recursos["CorPrincipal"] } } });
			estadosBotãoContador.States.Add(new VisualState { Name = "Disabled", Setters = { new Setter { Property = Label.TextColorProperty, Value = recursos["CorSímboloEscuro"] } } });
			recursos.Add("botãoContadorStyle", new Style(typeof(Label)) { Setters = { new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = new VisualStateGroupList { estadosBotãoContador } } } });

			Resources.Add(recursos);
			Resources.Add("EldavoFontIcon", FontePorPlataforma("eldavo", "eldavo.ttf#Regular"));
		}

		private static string FontePorPlataforma(string ios, string android)
		{
			// The implicit conversion from OnPlatform<string> picks the iOS or Android value for
			// the running platform.
			var fonte = new OnPlatform<string>();
			fonte.Platforms.Add(new On { Platform = new List<string> { Device.iOS }, Value = ios });
			fonte.Platforms.Add(new On { Platform = new List<string> { Device.Android }, Value = android });
			return fonte;
		}

		private static VisualState EstadoDesabilitado(ResourceDictionary recursos)
		{
			return new VisualState
			{
				Name = "Disabled",
				Setters =
				{
					new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#B08C8D8E") },
					new Setter { Property = Button.TextColorProperty, Value = recursos["CorTextoEscuro"] }
				}
			};
		}

		private static Setter EstadosComuns(VisualState normal, VisualState desabilitado)
		{
			return new Setter
			{
				Property = VisualStateManager.VisualStateGroupsProperty,
				Value = new VisualStateGroupList
				{
					new VisualStateGroup
					{
						// Xamarin.Forms applies the Normal and Disabled states only in a group
						// named CommonStates, switching them as IsEnabled changes.
						Name = "CommonStates",
						States = { normal, desabilitado }
					}
				}
			};
		}

		#endregion

	}
}

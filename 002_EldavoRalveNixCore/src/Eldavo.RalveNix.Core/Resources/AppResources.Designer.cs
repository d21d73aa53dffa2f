namespace Eldavo.RalveNix.Core.Resources {
    /// <summary>
    ///   Uma classe de recurso de tipo de alta segurança, para pesquisar cadeias de caracteres localizadas etc.
    /// </summary>
    // Essa classe foi gerada automaticamente pela classe StronglyTypedResourceBuilder
    // através de uma ferramenta como ResGen ou Visual Studio.
    // Para adicionar ou remover um associado, edite o arquivo .ResX e execute ResGen novamente
    // com a opção /str, ou recrie o projeto do VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        /// <summary>
        ///   Retorna a instância de ResourceManager armazenada em cache usada por essa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Eldavo.RalveNix.Core.Resources.AppResources", typeof(AppResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Substitui a propriedade CurrentUICulture do thread atual para todas as
        ///   pesquisas de recursos que usam essa classe de recurso de tipo de alta segurança.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            set => resourceCulture = value;
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Adicionado a maleta com sucesso.
        /// </summary>
        internal static string AdicionadoAMaletaComSucesso {
            get => ResourceManager.GetString("AdicionadoAMaletaComSucesso", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Adicionar na minha maleta.
        /// </summary>
        internal static string AdicionarNaMinhaMaleta {
            get => ResourceManager.GetString("AdicionarNaMinhaMaleta", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Adicionar Produto.
        /// </summary>
        internal static string AdicionarProduto {
            get => ResourceManager.GetString("AdicionarProduto", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Adicionar Produtos.
        /// </summary>
        internal static string AdicionarProdutos {
            get => ResourceManager.GetString("AdicionarProdutos", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Altere sua forma de pagamento na aba dados do pagamento..
        /// </summary>
        internal static string AltereSuaFormaDePagamento {
            get => ResourceManager.GetString("AltereSuaFormaDePagamento", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Ao sair, todos os dados serão perdidos..
        /// </summary>
        internal static string AoSairTodosOsDadosSerãoPerdidos {
            get => ResourceManager.GetString("AoSairTodosOsDadosSerãoPerdidos", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a App sincronizando, por favor aguarde e não trabalhe offline.
        /// </summary>
        internal static string AppSincronizando {
            get => ResourceManager.GetString("AppSincronizando", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Atenção.
        /// </summary>
        internal static string Atenção {
            get => ResourceManager.GetString("Atenção", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Atualizar estoque da maleta.
        /// </summary>
        internal static string AtualizarEstoqueMaleta {
            get => ResourceManager.GetString("AtualizarEstoqueMaleta", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Código da venda deve ser maior que 0..
        /// </summary>
        internal static string AvisoCodigoVendaZerado {
            get => ResourceManager.GetString("AvisoCodigoVendaZerado", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Preço dos produtos antes de confirmar incluindo o % extra para os contatos cadastrados.
        ///
        ///OU
        ///
        ///Em DESCONTO (%) &lt;DESCONTO EM %&gt; aplicar o desconto das mercadorias, em ADICIONAL (%) &lt;ADICIONAL EM %&gt; aplicar adicional das mercadorias, como exemplos, clientes que compra mais percentual de desconto ou nenhum desconto.
        ///
        ///OU
        ///
        ///Preço das mercadorias antes de confirmar incluindo o % e extra aplicado pelo desconto e/ou adicional..
        /// </summary>
        internal static string AvisoSalvarConfiguraçãoPreço {
            get => ResourceManager.GetString("AvisoSalvarConfiguraçãoPreço", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Essa promoção será válida assim que sincronizar os dados da aba Informações..
        /// </summary>
        internal static string AvisoSalvarPromoção {
            get => ResourceManager.GetString("AvisoSalvarPromoção", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Cancelar.
        /// </summary>
        internal static string Cancelar {
            get => ResourceManager.GetString("Cancelar", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Catálogo sem título.
        /// </summary>
        internal static string CatálogoSemTítulo {
            get => ResourceManager.GetString("CatálogoSemTítulo", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Catálogos Personalizados.
        /// </summary>
        internal static string CatálogosPersonalizados {
            get => ResourceManager.GetString("CatálogosPersonalizados", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Compartilhar.
        /// </summary>
        internal static string Compartilhar {
            get => ResourceManager.GetString("Compartilhar", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Compartilhar link de pagamento.
        /// </summary>
        internal static string CompartilharLinkDePagamento {
            get => ResourceManager.GetString("CompartilharLinkDePagamento", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Configurações.
        /// </summary>
        internal static string Configurações {
            get => ResourceManager.GetString("Configurações", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Configurar preço do aplicativo.
        /// </summary>
        internal static string ConfigurarPreçoDoAplicativo {
            get => ResourceManager.GetString("ConfigurarPreçoDoAplicativo", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Configurar preço do Produto.
        /// </summary>
        internal static string ConfigurarPreçoDoProduto {
            get => ResourceManager.GetString("ConfigurarPreçoDoProduto", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Tem certeza que deseja excluir o cadastro de &quot;{0}&quot;?.
        /// </summary>
        internal static string ConfirmaçãoMensagemExcluirCadastro {
            get => ResourceManager.GetString("ConfirmaçãoMensagemExcluirCadastro", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Tem certeza que deseja importar os contatos do seu celular?.
        /// </summary>
        internal static string ConfirmaçãoMensagemImportarContatos {
            get => ResourceManager.GetString("ConfirmaçãoMensagemImportarContatos", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Excluir Cadastro.
        /// </summary>
        internal static string ConfirmaçãoTítuloExcluirCadastro {
            get => ResourceManager.GetString("ConfirmaçãoTítuloExcluirCadastro", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Importar Contatos.
        /// </summary>
        internal static string ConfirmaçãoTítuloImportarContatos {
            get => ResourceManager.GetString("ConfirmaçãoTítuloImportarContatos", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Contatos importados.
        /// </summary>
        internal static string ContatosImportados {
            get => ResourceManager.GetString("ContatosImportados", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a {0} contatos importados com sucesso.
        /// </summary>
        internal static string ContatosImportadosComSucesso {
            get => ResourceManager.GetString("ContatosImportadosComSucesso", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Os contatos já importados não serão excluídos..
        /// </summary>
        internal static string ContatosJáImportadosNãoSerãoExcluídos {
            get => ResourceManager.GetString("ContatosJáImportadosNãoSerãoExcluídos", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Continuar.
        /// </summary>
        internal static string Continuar {
            get => ResourceManager.GetString("Continuar", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Crie um catálogo personalizado, dê um título, escolha os produtos, confira o preço e quando estiver tudo ok pode compartilhar..
        /// </summary>
        internal static string CrieUmCatálogoPersonalizadoCriado {
            get => ResourceManager.GetString("CrieUmCatálogoPersonalizadoCriado", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Deseja excluir?.
        /// </summary>
        internal static string DesejaExcluir {
            get => ResourceManager.GetString("DesejaExcluir", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Deseja modificar?.
        /// </summary>
        internal static string DesejaModificar {
            get => ResourceManager.GetString("DesejaModificar", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Deseja realmente sair?.
        /// </summary>
        internal static string DesejaRealmenteSair {
            get => ResourceManager.GetString("DesejaRealmenteSair", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Desistir.
        /// </summary>
        internal static string Desistir {
            get => ResourceManager.GetString("Desistir", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Desistir da promoção.
        /// </summary>
        internal static string DesistirDaPromoção {
            get => ResourceManager.GetString("DesistirDaPromoção", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a De um título para o catálogo.
        /// </summary>
        internal static string DeUmTítuloParaOCatalogo {
            get => ResourceManager.GetString("DeUmTítuloParaOCatalogo", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Devido à mudanças nas parcelas essa forma de pagamento deve ser alterada. Você poderá alterar a qualquer momento em &quot;Dados de Pagamento&quot;..
        /// </summary>
        internal static string DevidoÀMudançasEmOutrasParcelasEssaFormaDePagamentoDeveSerAlterada {
            get => ResourceManager.GetString("DevidoÀMudançasEmOutrasParcelasEssaFormaDePagamentoDeveSerAlterada", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Permissão para acessar os contatos foi negada pelo usuário.
        /// </summary>
        internal static string DiálogoMensagemPermissãoContatosNegada {
            get => ResourceManager.GetString("DiálogoMensagemPermissãoContatosNegada", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Disponível.
        /// </summary>
        internal static string Disponível {
            get => ResourceManager.GetString("Disponível", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Editar Título do Catálogo.
        /// </summary>
        internal static string EditarTítuloDoCatálogo {
            get => ResourceManager.GetString("EditarTítuloDoCatálogo", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Entrar em Contato.
        /// </summary>
        internal static string EntrarEmContato {
            get => ResourceManager.GetString("EntrarEmContato", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Erro ao compartilhar catálogo, tente novamente..
        /// </summary>
        internal static string ErroCompartilharCatálogo {
            get => ResourceManager.GetString("ErroCompartilharCatálogo", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Essa ação não poderá ser desfeita..
        /// </summary>
        internal static string EssaAçãoNãoPoderáSerDesfeita {
            get => ResourceManager.GetString("EssaAçãoNãoPoderáSerDesfeita", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Essa modificação não poderá ser desfeita. Você perderá link de pagamento que já tinha sido gerado e produtos selecionados..
        /// </summary>
        internal static string EssaModificaçãoNãoPoderáSerDesfeitaVocêPerderáLinkDePagamento {
            get => ResourceManager.GetString("EssaModificaçãoNãoPoderáSerDesfeitaVocêPerderáLinkDePagamento", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Excluir.
        /// </summary>
        internal static string Excluir {
            get => ResourceManager.GetString("Excluir", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Deseja excluir a configuração de preço?.
        /// </summary>
        internal static string ExcluirConfiguraçãoPergunta {
            get => ResourceManager.GetString("ExcluirConfiguraçãoPergunta", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Excluir Itens da Maleta.
        /// </summary>
        internal static string ExcluirItensMaleta {
            get => ResourceManager.GetString("ExcluirItensMaleta", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Fechar Sincronização.
        /// </summary>
        internal static string FecharSincronizacao {
            get => ResourceManager.GetString("FecharSincronizacao", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Importar.
        /// </summary>
        internal static string Importar {
            get => ResourceManager.GetString("Importar", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Importar Contatos.
        /// </summary>
        internal static string ImportarContatos {
            get => ResourceManager.GetString("ImportarContatos", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Indisponível.
        /// </summary>
        internal static string Indisponível {
            get => ResourceManager.GetString("Indisponível", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Internet do celular.
        /// </summary>
        internal static string InternetDoCelular {
            get => ResourceManager.GetString("InternetDoCelular", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Itens que serão atualizados da maleta:.
        /// </summary>
        internal static string ItensQueSeraoAtualizadosDaMaleta {
            get => ResourceManager.GetString("ItensQueSeraoAtualizadosDaMaleta", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Itens que serão removidos da maleta: .
        /// </summary>
        internal static string ItensQueSeraoRemovidosDaMaleta {
            get => ResourceManager.GetString("ItensQueSeraoRemovidosDaMaleta", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Link de pagamento gerado.
        /// </summary>
        internal static string LinkDePagamentoGerado {
            get => ResourceManager.GetString("LinkDePagamentoGerado", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Modificar.
        /// </summary>
        internal static string Modificar {
            get => ResourceManager.GetString("Modificar", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Modifique a forma de pagamento [pix, dinheiro, cartão, entre outras] para o que realmente a pessoa pagou..
        /// </summary>
        internal static string ModifiqueAFormaDePagamentoParaOQueRealmenteAPessoaPagou {
            get => ResourceManager.GetString("ModifiqueAFormaDePagamentoParaOQueRealmenteAPessoaPagou", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Nao.
        /// </summary>
        internal static string Nao {
            get => ResourceManager.GetString("Nao", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Não.
        /// </summary>
        internal static string Não {
            get => ResourceManager.GetString("Não", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Não foi possível gerar link de pagamento..
        /// </summary>
        internal static string NãoFoiPossívelGerarLink {
            get => ResourceManager.GetString("NãoFoiPossívelGerarLink", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Ocorreu um erro tente novamente..
        /// </summary>
        internal static string OcorreuUmErroTenteNovamente {
            get => ResourceManager.GetString("OcorreuUmErroTenteNovamente", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Ok.
        /// </summary>
        internal static string Ok {
            get => ResourceManager.GetString("Ok", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Parar.
        /// </summary>
        internal static string Parar {
            get => ResourceManager.GetString("Parar", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Parar a importação.
        /// </summary>
        internal static string PararAImportação {
            get => ResourceManager.GetString("PararAImportação", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Permissão.
        /// </summary>
        internal static string Permissão {
            get => ResourceManager.GetString("Permissão", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Produto adicionado com sucesso!.
        /// </summary>
        internal static string ProdutoAdicionadoComSucesso {
            get => ResourceManager.GetString("ProdutoAdicionadoComSucesso", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Produto não encontrado, conecte-se a internet..
        /// </summary>
        internal static string ProdutoNãoEncontradoConecteSeInternet {
            get => ResourceManager.GetString("ProdutoNãoEncontradoConecteSeInternet", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Produto não encontrado, entre em contato.
        /// </summary>
        internal static string ProdutoNãoEncontradoEntreEmContato {
            get => ResourceManager.GetString("ProdutoNãoEncontradoEntreEmContato", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Pular esta etapa.
        /// </summary>
        internal static string PularEstaEtapa {
            get => ResourceManager.GetString("PularEstaEtapa", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Resultado da pesquisa.
        /// </summary>
        internal static string ResultadosDaPesquisa {
            get => ResourceManager.GetString("ResultadosDaPesquisa", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Sair.
        /// </summary>
        internal static string Sair {
            get => ResourceManager.GetString("Sair", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Sair mesmo assim.
        /// </summary>
        internal static string SairMesmoAssim {
            get => ResourceManager.GetString("SairMesmoAssim", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Salvar.
        /// </summary>
        internal static string Salvar {
            get => ResourceManager.GetString("Salvar", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Salvar a promoção.
        /// </summary>
        internal static string SalvarAPromoção {
            get => ResourceManager.GetString("SalvarAPromoção", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Salvar configuração de preço.
        /// </summary>
        internal static string SalvarConfiguraçãoPreço {
            get => ResourceManager.GetString("SalvarConfiguraçãoPreço", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Segue o link de pagamento da sua compra..
        /// </summary>
        internal static string SegueOLinkDePagamentoDaSuaCompra {
            get => ResourceManager.GetString("SegueOLinkDePagamentoDaSuaCompra", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Sem nome.
        /// </summary>
        internal static string SemNome {
            get => ResourceManager.GetString("SemNome", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Sim.
        /// </summary>
        internal static string Sim {
            get => ResourceManager.GetString("Sim", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Sob Consulta.
        /// </summary>
        internal static string SobConsulta {
            get => ResourceManager.GetString("SobConsulta", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Tentar Novamente.
        /// </summary>
        internal static string TentarNovamente {
            get => ResourceManager.GetString("TentarNovamente", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Login do FAST MOBILE..
        /// </summary>
        internal static string TextoLogin {
            get => ResourceManager.GetString("TextoLogin", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Todos Clientes.
        /// </summary>
        internal static string TodosClientes {
            get => ResourceManager.GetString("TodosClientes", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Todos os dados serão excluidos e não poderão ser recuperados..
        /// </summary>
        internal static string TodosOsDadosSerãoExcluidosENãoPoderãoSerRecuperados {
            get => ResourceManager.GetString("TodosOsDadosSerãoExcluidosENãoPoderãoSerRecuperados", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Token expirou, por favor faça o login novamente..
        /// </summary>
        internal static string TokenExpirouGerarNovoLogin {
            get => ResourceManager.GetString("TokenExpirouGerarNovoLogin", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Veja este catálogo que selecionei pra você na FAST MOBILE ….
        /// </summary>
        internal static string VejaEsteCatálogoQueSelecionei {
            get => ResourceManager.GetString("VejaEsteCatálogoQueSelecionei", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Venda simplificada registrada com sucesso.
        ///
        ///Você poderá verificar o pagamento na aba *Clientes*..
        /// </summary>
        internal static string VendaSimplificadaRegitrada {
            get => ResourceManager.GetString("VendaSimplificadaRegitrada", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Ver Maleta.
        /// </summary>
        internal static string VerMaleta {
            get => ResourceManager.GetString("VerMaleta", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Você ainda não criou um catálogo personalizado..
        /// </summary>
        internal static string VocêAindaNãoCriouUmCatálogoPersonalizado {
            get => ResourceManager.GetString("VocêAindaNãoCriouUmCatálogoPersonalizado", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Você precisa de internet para fazer um link de pagamento..
        /// </summary>
        internal static string VocePrecisaDeInternetLinkPagamento {
            get => ResourceManager.GetString("VocePrecisaDeInternetLinkPagamento", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Você vai perder os produtos selecionados..
        /// </summary>
        internal static string VoceVaiPerderOsProdutosSelecionados {
            get => ResourceManager.GetString("VoceVaiPerderOsProdutosSelecionados", resourceCulture);
        }
        
        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Voltar.
        /// </summary>
        internal static string Voltar {
            get => ResourceManager.GetString("Voltar", resourceCulture);
        }
    }
}

/*
 * Pulls products from the remote catalog in batches and then downloads each product's main image.
 * SincronizarProdutos first syncs collections. It then repeatedly fetches products newer than the
 * stored sync code, upserts them, and starts BaixarImagensPrincipais without awaiting it when no
 * images were pending. BaixarImagensPrincipais drains the pending-image queue and publishes
 * ProgressoSincronizaçãoEvent payloads for progress, pauses and completion. Each routine has its
 * own busy flag and lock, so a second call made while it runs returns at once. PararSincronização
 * asks both loops to stop.
 */
using AutoMapper;
using Prism.Events;
using Eldavo.RalveNix.Core.Factories;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.RecursosAparelho;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;

namespace Eldavo.RalveNix.Core.Services.Sincronizacao
{
    public class SincronizadorDeProdutos : ISincronizadorDeProdutos
    {
        private readonly IEldavoAPIService _catalogoProdutosService;
        private readonly IProdutosRepositório _produtosRepositório;
        private readonly IMapper _mapper;
        private readonly IProdutoImagemSyncRepositório _produtoImagemSyncRepositório;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IConnectivity _connectivity;
        private readonly IEventAggregator _eventAggregator;
        private readonly IGeradorDeImagensDoProduto _geradorDeImagensDoProdutoService;
        private readonly ISincronizadorDeColeções _sincronizadorDeColeções;
        private readonly IColeçõesRepositório _coleçõesRepositório;
        private readonly IPreferences _preferences;
        /// <summary>
        /// True while SincronizarProdutos runs. It is set and cleared only under _padlockProdutos,
        /// so overlapping calls return without doing any work.
        /// </summary>
        private bool _estáSincronizandoProdutos;
        private static readonly object _padlockProdutos = new object();
        private static readonly object _padlockImagens = new object();

        private bool _estáSincronizandoImagens;
        /// <summary>
        /// Stop requests read by the two while loops. Each run resets its own flag to false when it
        /// starts, so a stop issued before a run begins has no effect on that run.
        /// </summary>
        private bool devePararSincronizaçãoDeProdutos;
        private bool devePararSincronizaçãoDeImagens;

        public SincronizadorDeProdutos(IEldavoAPIService catalogoProdutosService,
            IProdutosRepositório produtosRepositório,
            IMapper mapper,
            IProdutoImagemSyncRepositório produtoImagemSyncRepositório,
            IHttpClientFactory httpClientFactory,
            IConnectivity connectivity,
            IEventAggregator eventAggregator,
            IGeradorDeImagensDoProduto geradorDeImagensDoProdutoService,
            ISincronizadorDeColeções sincronizadorDeColeções,
            IColeçõesRepositório coleçõesRepositório, 
            IPreferences preferences)
        {
            _catalogoProdutosService = catalogoProdutosService;
            _produtosRepositório = produtosRepositório;
            _mapper = mapper;
            _produtoImagemSyncRepositório = produtoImagemSyncRepositório;
            _httpClientFactory = httpClientFactory;
            _connectivity = connectivity;
            _eventAggregator = eventAggregator;
            _geradorDeImagensDoProdutoService = geradorDeImagensDoProdutoService;
            _sincronizadorDeColeções = sincronizadorDeColeções;
            _coleçõesRepositório = coleçõesRepositório;
            _preferences = preferences;
        }

        public async Task SincronizarProdutos()
        {
            // Check-and-set happens under the lock so only one caller proceeds. The finally block
            // clears the flag, including after the early connectivity returns.
            lock (_padlockProdutos)
            {
                if (!_estáSincronizandoProdutos)
                {
                    _estáSincronizandoProdutos = true;
                }
                else return;
            }

            // Any exception in this block is swallowed by the empty catch below. The caller sees a
            // normal completion, and only the busy flag is reset.
            try
            {
                devePararSincronizaçãoDeProdutos = false;
                if (!_connectivity.PossuiConexãoParaSincronizaçãoDeProdutos(_preferences)) return;

                // Collections are synced first because ObterProdutos filters its request by the
                // collection ids stored locally.
                await _sincronizadorDeColeções.SincronizarColeções();

                var dadosDeOrigem = await ObterProdutos();

                // Published once before the loop, with a fixed TotalItems of 40 and no
                // ItensSincronizados value.
                _eventAggregator.GetEvent<ProgressoSincronizaçãoEvent>().Publish(new ProgressoSincronizaçãoPayload
                {
                    MensagemSicronizacao = "Minha maleta",
                    EstáSincronizando = true,
                    SincronnizacaoFinalizada = false,
                    TotalItems = 40
                });

                // Loops until the API returns a null or empty batch or PararSincronização sets the
                // stop flag. Connectivity is rechecked on every pass.
                while (dadosDeOrigem?.Produtos?.Any() == true && !devePararSincronizaçãoDeProdutos)
                {
                    if (!_connectivity.PossuiConexãoParaSincronizaçãoDeProdutos(_preferences)) return;

                    var totalImagensPerdentes = await _produtoImagemSyncRepositório.ObterTotalImagensPendentes();
                    var produtos = _mapper.Map<IEnumerable<Produto>>(dadosDeOrigem.Produtos);

                    foreach (var produto in produtos)
                    {
                        await _produtosRepositório.InserirOuAtualizarProduto(produto);
                    }

                    if (totalImagensPerdentes == 0)
                    {
                        // Fire-and-forget: the returned task is discarded, so its exceptions are
                        // not observed here. If a download is already running, its busy flag makes
                        // this call return immediately.
                        _ = BaixarImagensPrincipais();
                    }

                    // ObterProdutos re-reads the newest stored sync code. The loop therefore moves
                    // forward only as far as that code changes after the upserts above.
                    dadosDeOrigem = await ObterProdutos();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (_padlockProdutos)
                {
                    _estáSincronizandoProdutos = false;
                }
            }
        }

        public async Task BaixarImagensPrincipais()
        {
            lock (_padlockImagens)
            {
                if (!_estáSincronizandoImagens)
                {
                    _estáSincronizandoImagens = true;
                }
                else return;
            }

            // Set only by the outer catch and read again in finally, so the final event reports
            // whether the run ended in a pause.
            bool erroSync = false;
            string mensagemErro = "";

            try
            {
                devePararSincronizaçãoDeImagens = false;
                // An early return here or inside the loop still reaches finally, which publishes a
                // completion event with SincronnizacaoFinalizada true and no error.
                if (!_connectivity.PossuiConexãoParaSincronizaçãoDeProdutos(_preferences)) return;

                var imagens = await _produtoImagemSyncRepositório.ObterImagensPendentes();

                while (imagens?.Any() == true && !devePararSincronizaçãoDeImagens)
                {
                    if (!_connectivity.PossuiConexãoParaSincronizaçãoDeProdutos(_preferences)) return;

                    // Progress is derived from two counts. With 100 products and 30 images
                    // pending, the payload shows 70 of 100 synchronized.
                    var totalProdutos = await _produtosRepositório.ObterTotalProdutos();
                    var totalImagensPerdentes = await _produtoImagemSyncRepositório.ObterTotalImagensPendentes();

                    _eventAggregator.GetEvent<ProgressoSincronizaçãoEvent>().Publish(new ProgressoSincronizaçãoPayload
                    {
                        MensagemSicronizacao = "Produtos",
                        SincronnizacaoFinalizada = false,
                        EstáSincronizando = true,
                        TotalItems = totalProdutos,
                        ItensSincronizados = totalProdutos - totalImagensPerdentes
                    });

                    // A new client is created for each pass over the queue, and each request is
                    // limited to 10 seconds. A timeout surfaces as TaskCanceledException, which
                    // ConstruirMensagemDeErro reports as a lost connection.
                    var client = _httpClientFactory.CriarHttpClient();
                    client.Timeout = TimeSpan.FromSeconds(10);

                    foreach (var imagemPendente in imagens)
                    {
                        try
                        {
                            // Only the first code in the comma-separated ImagensSequência is
                            // fetched: for "12,13,14" the URL uses "12". An empty first entry
                            // removes the item from the queue without a download.
                            var codigoImagemArmazenada = imagemPendente.Produto.ImagensSequência.Split(',').FirstOrDefault();

                            if (!string.IsNullOrEmpty(codigoImagemArmazenada))
                            {
                                var url = _geradorDeImagensDoProdutoService.ConstruirUrlOnline(
                                    imagemPendente.Produto.CódigoProduto,
                                    imagemPendente.Produto.CódigoCor,
                                    codigoImagemArmazenada,
                                    false,
                                    false
                                    );

                                var imagemEmBytes = await client.GetByteArrayAsync(url);

                                await _produtoImagemSyncRepositório.PersistirImagem(imagemPendente, imagemEmBytes);
                            }
                            else
                            {
                                await _produtoImagemSyncRepositório.RemoverPendentes(imagemPendente);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A 404 is recognized by matching HttpClient's message text, and that
                            // image is removed from the queue so it is not retried. Any other
                            // error goes to the outer catch and ends the whole download run.
                            if (!ex.Message.Contains("Response status code does not indicate success: 404 (Not Found)"))
                                throw ex;

                            await _produtoImagemSyncRepositório.RemoverPendentes(imagemPendente);
                        }
                    }

                    // The queue is re-read after each pass. The loop ends only when the queue
                    // comes back empty or a stop is requested.
                    imagens = await _produtoImagemSyncRepositório.ObterImagensPendentes();
                }
                return;
            }
            catch (Exception ex)
            {
                // A failure publishes two events. This one carries EstáSincronizando false and the
                // pause reason, then the one in finally repeats DownloadPausado and the same
                // message.
                erroSync = true;
                mensagemErro = ConstruirMensagemDeErro(ex);

                _eventAggregator.GetEvent<ProgressoSincronizaçãoEvent>().Publish(new ProgressoSincronizaçãoPayload
                {
                    SincronnizacaoFinalizada = false,
                    EstáSincronizando = false,
                    DownloadPausado = erroSync,
                    MensagemErro = erroSync ? mensagemErro : ""
                });
            }
            finally
            {
                lock (_padlockImagens)
                {
                    _estáSincronizandoImagens = false;
                }

                _eventAggregator.GetEvent<ProgressoSincronizaçãoEvent>().Publish(new ProgressoSincronizaçãoPayload
                {
                    MensagemSicronizacao = "Todos os itens atualizados.",
                    SincronnizacaoFinalizada = true,
                    EstáSincronizando = false,
                    DownloadPausado = erroSync,
                    MensagemErro = erroSync ? mensagemErro : ""
                });
            }
        }

        /// <summary>
        /// Maps the exception type to the message shown to the user. WebException,
        /// TaskCanceledException and HttpRequestException are reported as a lost connection.
        /// IOException, and an ArgumentException with that exact message text, are reported as a
        /// full disk. Anything else gives a generic error.
        /// </summary>
        private string ConstruirMensagemDeErro(Exception ex)
        {
            if (ex is WebException || ex is TaskCanceledException || ex is HttpRequestException)
                return "Pausado por falta de conexão";

            if (ex is IOException)
                return "Pausado por disco cheio";

            if (ex is ArgumentException && ex.Message?.Contains("array too small. numBytes/offset wrong") == true)
                return "Pausado por disco cheio";

            return "Ocorreu um erro na sincronização";
        }

        /// <summary>
        /// Always asks for page 1 with 50 items, passing the newest stored sync code and every
        /// locally stored collection id.
        /// </summary>
        private async Task<DadosProdutoDTO> ObterProdutos()
        {            
            var códigoSyncMaisRecente = await _produtosRepositório.ObterCódigoSyncMaisRecente();

            IEnumerable<int> códigoColeções = (await _coleçõesRepositório.ObterColeções()).Select(x => x.Id);
            var dadosDeOrigem = await _catalogoProdutosService.ObterProdutos(
                página: 1,
                quantidadePorPágina: 50,
                códigoSync: códigoSyncMaisRecente,
                listaColeções: códigoColeções
            );
            return dadosDeOrigem;
        }

        /// <summary>
        /// Only sets the two flags, which the loops see at their next check. A batch already in
        /// progress finishes first, and a run that starts later clears the flags again.
        /// </summary>
        public void PararSincronização()
        {
            devePararSincronizaçãoDeImagens = true;
            devePararSincronizaçãoDeProdutos = true;
        }
    }
}

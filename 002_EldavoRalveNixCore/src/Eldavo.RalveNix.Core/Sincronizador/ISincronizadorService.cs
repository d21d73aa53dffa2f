/*
 * Contract for app-level sync triggers: one forces a sync of the whole app, the other syncs only
 * for a new version. Both return void, so callers get no task to await and no error to observe.
 */
using Dapper;
using Matcha.BackgroundService;
using Eldavo.RalveNix.Core.Helpers;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Repositórios;
using System;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Prism;
using Prism.Events;
using Eldavo.RalveNix.Core.Store.Interfaces;
using Xamarin.Essentials;
using Version = System.Version;

namespace Eldavo.RalveNix.Core.Sincronizador
{
    public interface ISincronizadorService
    {
        void ForcaSincronizacaoDoAplicativo();
        void SincronizaSeForNovaVersao();
    }
}

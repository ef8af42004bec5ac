/*
 * Hands out upload URLs for numbered parts, fetching them from the storage client in cohorts of
 * BatchSize consecutive parts. One map links each part number to a cohort id and another links
 * that id to the cohort holding its URLs and their expiration. GetPart looks the part up without
 * locking; on a miss it takes the fetch semaphore, looks again, and appends cohorts until the part
 * is covered. A cohort whose URLs expire within RefreshTime is fetched again under its own
 * semaphore before a URL is returned. When no upload key is given, the first response supplies it.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Storage.Client.Entities;

using Autodesk.Http.Fluent;

namespace Autodesk.Storage.Client.Internals
{
    public sealed class UploadPartsUrlProvider : IUploadPartsUrlProvider, IDisposable
    {
        /// <summary>
        /// The part count is optional; when set it must be positive and caps how many URLs are
        /// requested. The upload key may be empty, in which case the first batch fills it in.
        /// </summary>
        public UploadPartsUrlProvider(IStorageClient client, CommonUploadComponents uploadInfo, string uploadKey)
        {
            Check.IsNotNull(uploadInfo, nameof(uploadInfo));
            Check.IsNotNullOrWhitespace(uploadInfo.BucketKey, nameof(uploadInfo.BucketKey));
            Check.IsNotNullOrWhitespace(uploadInfo.ObjectKey, nameof(uploadInfo.ObjectKey));
            Check.IsNotNull(client, nameof(client));
            if (uploadInfo.PartCount.HasValue)
            {
                Check.IsPositive(uploadInfo.PartCount.Value, nameof(uploadInfo.PartCount));
            }

            _uploadInfo = uploadInfo;
            _client = client;
            UploadKey = uploadKey;
        }

        public string UploadKey { get; private set; }
        /// <summary>
        /// Number of parts requested per call to the storage client.
        /// </summary>
        public int BatchSize { get; set; } = 5;
        /// <summary>
        /// Expiry margin: with the 5 s default, URLs expiring in 3 s are fetched again before use.
        /// </summary>
        public TimeSpan RefreshTime { get; set; } = TimeSpan.FromSeconds(5);

        public async Task<Uri> GetPart(int partNumber, CancellationToken ct)
        {
            if (_uploadInfo.PartCount.HasValue)
            {
                // Parts are numbered from 1 up to PartCount inclusive; with PartCount 10, part 11
                // fails this check.
                Check.IsLessThan(partNumber, _uploadInfo.PartCount.Value + 1, nameof(partNumber));
            }
            
            // Lock-free lookup; both maps are concurrent, so reads can run while another caller
            // adds cohorts.
            Maybe<UriCohort> cohort = GetCohort(partNumber);
            if (cohort.HasValue)
            {
                return await GetPartFromCohort(cohort.Value, partNumber, ct).ConfigureAwait(false);
            }

            // Only one caller at a time may add cohorts, since _lastPart is not thread-safe.
            await _fetchSemaphore.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                // Looks again after the wait, since another caller may have added this part's
                // cohort meanwhile.
                cohort = GetCohort(partNumber);
                if (cohort.HasValue)
                {
                    return await GetPartFromCohort(cohort.Value, partNumber, ct).ConfigureAwait(false);
                }

                var newCohort = await AddCohorts(partNumber, ct).ConfigureAwait(false);
                return await GetPartFromCohort(newCohort, partNumber, ct).ConfigureAwait(false);
            }
            finally
            {
                _fetchSemaphore.Release();
            }
        }

        /// <summary>
        /// Empty means no cohort covers the part yet; a part mapped to an absent cohort, or to one
        /// whose URL map lacks it, throws instead.
        /// </summary>
        private Maybe<UriCohort> GetCohort(int partNumber)
        {
            if (_partsToCohortMap.TryGetValue(partNumber, out var cohortId))
            {
                if (!_cohortMap.TryGetValue(cohortId, out var cohort))
                {
                    throw new ArgumentException("Cohort not in map");
                }

                if (!cohort.Uris.ContainsKey(partNumber))
                {
                    throw new ArgumentException("PartNumber not in cohort");
                }

                return cohort;
            }

            return Maybe.Empty<UriCohort>();
        }

        private async Task<Uri> GetPartFromCohort(UriCohort cohort, int partNumber, CancellationToken ct)
        {
            Check.IsNotNull(cohort, nameof(cohort));

            // Double-checked: only one caller per cohort fetches again, and the others wait, then
            // find the new expiration.
            if (!cohort.NeedsRefresh(RefreshTime))
            {
                return cohort.Uris[partNumber];
            }

            await cohort.CohortSemaphore.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                if (cohort.NeedsRefresh(RefreshTime))
                {
                    await RefreshCohort(cohort, ct).ConfigureAwait(false);
                }

                return cohort.Uris[partNumber];
            }
            finally
            {
                cohort.CohortSemaphore.Release();
            }
        }

        /// <summary>
        /// Asks for the same part range again with the known upload key and swaps in the new URLs
        /// and expiration; the cohort id and part mappings stay unchanged.
        /// </summary>
        private async Task RefreshCohort(UriCohort cohort, CancellationToken ct)
        {
            var request = new GetUploadUrlsRequest
            {
                ObjectKey = _uploadInfo.ObjectKey,
                BucketKey = _uploadInfo.BucketKey,
                FirstPart = cohort.FromPart,
                Parts = cohort.Size,
                UploadKey = UploadKey,
                UseAcceleration = _uploadInfo.UseAcceleration
            };

            var response = await _client.GetUploadUrls(request, _uploadInfo.Properties, ct).ConfigureAwait(false);
            var body = response.Body;

            // Zip pairs part numbers with URLs in order and stops at the shorter sequence, so a
            // reply with fewer URLs leaves the later parts out.
            var urlMap = Enumerable
                         .Range(cohort.FromPart, cohort.Size)
                         .Zip(body.Urls, (partNumber, uri) => (partNumber, uri))
                         .ToDictionary(x => x.partNumber, x => new Uri(x.uri));

            cohort.Uris = urlMap;
            cohort.UrlExpiration = body.UrlExpiration;
        }

        private async Task<UriCohort> AddCohorts(int partNumber, CancellationToken ct)
        {
            // it is possible to request a part out of order - we need to make our life easier by filling in all
            // the missing cohorts
            do
            {
                // Runs at least once; with BatchSize 5, _lastPart 0 and part 12 requested, it adds
                // parts 1–5, 6–10 and 11–15, leaving _lastPart at 15.
                await AddCohort(_lastPart + 1, ct).ConfigureAwait(false);
            } while (_lastPart < partNumber);

            var cohort = GetCohort(partNumber);
            if (cohort.HasNoValue)
            {
                throw new ArgumentException("Part not added to cohort");
            }
            
            return cohort.Value;
        }

        private async Task<UriCohort> AddCohort(int firstPart, CancellationToken ct)
        {
            // firstPart is always _lastPart + 1 here, so trimming against _lastPart applies to
            // this batch: with PartCount 12, BatchSize 5 and _lastPart 10, 12 − 10 = 2 URLs are
            // requested.
            int batchSize = BatchSize;
            if (_uploadInfo.PartCount.HasValue)
            {
                if (_lastPart + BatchSize > _uploadInfo.PartCount.Value)
                {
                    batchSize = _uploadInfo.PartCount.Value - _lastPart;
                }
            }

            var request = new GetUploadUrlsRequest
            {
                ObjectKey = _uploadInfo.ObjectKey,
                BucketKey = _uploadInfo.BucketKey,
                FirstPart = firstPart,
                Parts = batchSize,
                UploadKey = UploadKey,
                UseAcceleration = _uploadInfo.UseAcceleration
            };

            var response = await _client.GetUploadUrls(request, _uploadInfo.Properties, ct).ConfigureAwait(false);
            var body = response.Body;
            // Only the first batch of a new upload adopts the server's key; every later request
            // sends it back.
            if (string.IsNullOrWhiteSpace(UploadKey))
            {
                UploadKey = body.UploadKey;
            }

            var urlMap = Enumerable
                         .Range(firstPart, batchSize)
                         .Zip(body.Urls, (partNumber, uri) => (partNumber, uri))
                         .ToDictionary(x => x.partNumber, x => new Uri(x.uri));

            var newCohort = new UriCohort
            {
                FromPart = firstPart,
                Size = batchSize,
                CohortId = Guid.NewGuid(),
                UrlExpiration = body.UrlExpiration,
                Uris = urlMap
            };

            // The cohort is stored before any part points to it, so a lock-free GetCohort never
            // finds a part whose cohort id is missing.
            _cohortMap[newCohort.CohortId] = newCohort;
            for (int i = firstPart; i < firstPart + batchSize; i++)
            {
                _partsToCohortMap[i] = newCohort.CohortId;
            }

            // Only written while the fetch semaphore is held.
            _lastPart = firstPart + batchSize - 1;
            
            return newCohort;
        }

        private readonly CommonUploadComponents _uploadInfo;

        // initialize on creation
        private readonly IStorageClient _client;
        
        /// <summary>
        /// Part number to cohort id, read without locking by GetPart.
        /// </summary>
        private readonly ConcurrentDictionary<int, Guid> _partsToCohortMap = new ConcurrentDictionary<int, Guid>();
        private readonly IDictionary<Guid, UriCohort> _cohortMap = new ConcurrentDictionary<Guid, UriCohort>();
        /// <summary>
        /// Lets one caller at a time create cohorts and write _lastPart.
        /// </summary>
        private readonly SemaphoreSlim _fetchSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Highest part covered by any cohort; 0 before the first fetch, so the first cohort starts
        /// at part 1.
        /// </summary>
        private int _lastPart;

        /// <summary>
        /// Disposes the fetch semaphore and each cohort's semaphore.
        /// </summary>
        public void Dispose()
        {
            _fetchSemaphore.Dispose();
            
            foreach (var cohort in _cohortMap.Values)
            {
                cohort.Dispose();
            }
        }

        /// <summary>
        /// One batch of consecutive parts with their URLs, one shared expiration from the response,
        /// and a semaphore that lets only one caller fetch the batch again.
        /// </summary>
        private sealed class UriCohort : IDisposable
        {
            public int FromPart { get; set; }
            public int Size { get; set; }
            public Guid CohortId { get; set; }
            public DateTimeOffset UrlExpiration { get; set; }
            public SemaphoreSlim CohortSemaphore { get; } = new SemaphoreSlim(1);
            public Dictionary<int, Uri> Uris { get; set; } = new Dictionary<int, Uri>();

            public bool NeedsRefresh(TimeSpan refreshTime)
            {
                // True when the URLs have already expired or expire within the margin from now.
                return UrlExpiration < DateTimeOffset.Now + refreshTime;
            }

            public void Dispose()
            {
                CohortSemaphore.Dispose();
            }
        }
    }
}

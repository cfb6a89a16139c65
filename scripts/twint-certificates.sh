#!/bin/bash
# Makes the certificates of a manual run against the TWINT stand-in in twint/ (not committed; the build copies them next to the
# programs): the merchant's client certificate that TWINTClass loads (GeneralSettings.TWINTCertificate, password
# TWINTCertificatePassword "twint") and the stand-in's server certificate for 127.0.0.1, which goes into the trust store of this
# user that Mono's TLS reads (new-certs/Trust, PEM named by the subject hash; a second run replaces it), so that the service trusts
# the address of the client endpoint TWINTMerchantIntPort. PKCS#12 with the legacy encryption Mono reads.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p twint
certificate() {
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=$2" "${@:3}" -keyout "twint/$1.key" -out "twint/$1.crt" 2>/dev/null
    openssl pkcs12 -export -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout pass:twint \
        -inkey "twint/$1.key" -in "twint/$1.crt" -out "twint/$1.p12"
}
certificate merchant "MPPA merchant"
certificate standin "MPPA TWINT stand-in" -addext subjectAltName=IP:127.0.0.1,DNS:127.0.0.1
trust="$HOME/.config/.mono/new-certs/Trust"
mkdir -p "$trust"
cp twint/standin.crt "$trust/$(openssl x509 -noout -subject_hash -in twint/standin.crt).0"

# srxlocal1.ps1 - the payload wrapper of SRXPSHost.
# PSRunner dot-sources it from the program folder after it has set $SRX, $PSSessionOption
# and one variable per script parameter; SRXArgNames names the parameters to pass.
# It runs the payload by SRXPayloadKind (0 script file, 1 cmdlet, 2 script block, 3 function)
# locally or on SRXTarget, and clears SRXEnv.SRXTermError once the payload has ended.
[CmdletBinding()]
param()

$SRXEnv = $SRX.SRXEnv

$SRXArgs = @{}
foreach ($SRXArgName in $SRX.SRXArgNames) {
    $SRXArgs[$SRXArgName] = Get-Variable -Name $SRXArgName -ValueOnly
}

foreach ($SRXProfile in $SRX.SRXProfiles) {
    . $SRXProfile
}

switch ($SRX.SRXPayloadKind) {
    0 { $SRXCode = Get-Content -LiteralPath $SRX.SRXPayload -Raw }
    2 { $SRXCode = $SRX.SRXPayload }
    default { $SRXCode = "& '$($SRX.SRXPayload)' @args" }
}

$SRXSession = $null
if ($SRX.SRXTarget) {
    $SRXRemote = @{ ConnectionUri = $SRX.SRXTarget; Authentication = $SRX.SRXAuth; SessionOption = $PSSessionOption }
    if ($SRX.SRXCredential) { $SRXRemote.Credential = $SRX.SRXCredential }
    if ($SRX.SRXConfigName) { $SRXRemote.ConfigurationName = $SRX.SRXConfigName }
    try { $SRXSession = New-PSSession @SRXRemote -ErrorAction Stop }
    catch { throw }   # no session: the job ends with its error, the payload does not run here
    if ($SRXEnv.SRXImplicitRemoting) {
        $SRXImplicit = $SRXEnv.SRXImplicitRemoting
        if ($SRXImplicit.Module) { Invoke-Command -Session $SRXSession -ScriptBlock { param($m) Import-Module $m } -ArgumentList (, $SRXImplicit.Module) }
        $SRXImport = @{ Session = $SRXSession; AllowClobber = $true }
        if ($SRXImplicit.Module) { $SRXImport.Module = $SRXImplicit.Module }
        if ($SRXImplicit.CommandName) { $SRXImport.CommandName = $SRXImplicit.CommandName }
        $null = Import-PSSession @SRXImport
        $SRXSession = $null
    }
    else {
        if ($SRXEnv.SRXImports) { Invoke-Command -Session $SRXSession -ScriptBlock { param($m) Import-Module $m } -ArgumentList (, $SRXEnv.SRXImports) }
        if ($SRXEnv.SRXSnapIns) { Invoke-Command -Session $SRXSession -ScriptBlock { param($s) Add-PSSnapin $s } -ArgumentList (, $SRXEnv.SRXSnapIns) }
    }
}

$SRX.SRXPayloadStarted = Get-Date
if ($SRXSession) {
    Invoke-Command -Session $SRXSession -ScriptBlock { param($code, $arguments) & ([scriptblock]::Create($code)) @arguments } -ArgumentList $SRXCode, $SRXArgs
    Remove-PSSession $SRXSession
}
elseif ($SRX.SRXPayloadKind -eq 0) {
    & $SRX.SRXPayload @SRXArgs
}
else {
    & ([scriptblock]::Create($SRXCode)) @SRXArgs
}
$SRXEnv.SRXTermError = $false
